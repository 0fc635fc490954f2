/*
 * Crossfades to "Money"; every DoAction call, whatever its string, instantiates Tools[0].
 */
using UnityEngine;

public class StateMoney : BasicState
{
    public StateMoney(Zombie target, int id)
		: base(target, id)
	{
        target.model.animation.CrossFade("Money");
	}

    public override void DoAction(string action)
    {
        GameObject.Instantiate(target.Tools[0]);
    }
}
