/*
 * Sets the animator's "listening" flag and counts target.time only while the base state is
 * "listen_out". Update returns 0 once that time reaches the state's length.
 */
using UnityEngine;

public class StateListening : BasicState
{
    private bool flag;
    private float time;

    public StateListening(Zombie target, int id)
		: base(target, id)
	{
        target.time = 0;
        target.animator.SetBool("listening", true);
	}

    public override int Update()
    {
        if (target.currentBaseState.IsName("listen_out"))
        {
            target.time += Time.deltaTime;
            // Stays true, so the exit check keeps running after "listen_out" is reached.
            flag = true;
        }


        if (flag && target.time >= target.currentBaseState.length)
        {
            Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            return 0;
        }

        return id;
    }
}
