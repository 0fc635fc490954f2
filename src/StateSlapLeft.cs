/*
 * Entering this state crossfades the model's animation to the "slapLeft" clip.
 */
using UnityEngine;

public class StateSlapLeft : BasicState
{
    public StateSlapLeft(Zombie target, int id)
		: base(target, id)
	{
        target.model.animation.CrossFade("slapLeft");
	}
}
