/*
 * Entering this state stops the music and plays the model's "dance" clip.
 */
using UnityEngine;

public class StateDance : BasicState
{
    public StateDance(Zombie target, int id)
		: base(target, id)
	{
        MusicController.Instance.StopPlaying();
        target.model.animation.Play("dance");
	}
}
