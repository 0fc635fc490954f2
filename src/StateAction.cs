/*
 * Sets the animator's "look" flag, then clears it and returns 0 once target.time reaches the
 * current base state's length.
 */
using UnityEngine;

public class StateAction : BasicState
{
	
	public StateAction(Zombie target, int id)
		: base(target, id)
	{
        DoRandomAction();
		target.time = 0;
	}
	
	public override int Update()
	{
        target.time += Time.deltaTime;

		if (target.time >= target.currentBaseState.length)
		{
			target.animator.SetBool("look", false);
			return 0;
		}
		
		return id;
	}
	
	private void DoRandomAction()
	{
		target.animator.SetBool("look", true);
	}
}
