/*
 * Entering this state crossfades the model's animation to the "slapRight" clip.
 */
using UnityEngine;

public class StateSlapRight : BasicState
{
    public StateSlapRight(Zombie target, int id)
		: base(target, id)
	{
        target.model.animation.CrossFade("slapRight");
	}
}
