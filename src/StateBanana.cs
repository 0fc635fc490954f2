/*
 * Entering this state stops the music and plays the model's "banana" clip.
 */
using UnityEngine;

public class StateBanana : BasicState
{
    public StateBanana(Zombie target, int id)
		: base(target, id)
	{
        MusicController.Instance.StopPlaying();
        target.model.animation.Play("banana");
	}
}
