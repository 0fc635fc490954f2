/*
 * Crossfades the zombie's own animation to the "Itchi" clip on entering.
 */
using UnityEngine;

public class StateItch : BasicState
{
    public StateItch(Zombie target, int id)
		: base(target, id)
	{
        target.animation.CrossFade("Itchi");
	}
}
