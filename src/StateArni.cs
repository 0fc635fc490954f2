/*
 * Entering this state stops the music and plays the model's "arni" clip.
 */
using UnityEngine;

public class StateArni : BasicState
{
    public StateArni(Zombie target, int id)
		: base(target, id)
	{
        MusicController.Instance.StopPlaying();
        target.model.animation.Play("arni");
	}
}
