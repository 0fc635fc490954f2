/*
 * Plays a flag dance in three phases. The start clip plays with looped "flagDance" music, then a
 * loop clip runs until a left mouse click. That click stops the music and crossfades to an end
 * clip. Update returns 0 once the end clip has stopped, and its own id until then.
 */
using UnityEngine;

public class StateFlag : BasicState
{
    private enum EPhases
    {
        PHASE_IN,
        PHASE_LOOP,
        PHASE_OUT
    }

    private EPhases Phase;

    public StateFlag(Zombie target, int id)
		: base(target, id)
	{
        MusicController.Instance.PlayEffectByNameLooped("flagDance");
        target.model.animation.Play("flag_start");
        Phase = EPhases.PHASE_IN;
	}

    public override int Update()
    {
        switch (Phase)
        {
            case EPhases.PHASE_IN:
                // Waits until no clip is playing on the model before switching to the loop.
                if (!target.model.animation.isPlaying)
                {
                    target.model.animation.CrossFade("flag_loop");
                    Phase = EPhases.PHASE_LOOP;
                }
                break;
            case EPhases.PHASE_LOOP:
                if (Input.GetMouseButtonDown(0))
                {
                    MusicController.Instance.StopPlaying();
                    target.model.animation.CrossFade("flag_end");
                    Phase = EPhases.PHASE_OUT;
                }
                break;
            case EPhases.PHASE_OUT:
                if (!target.model.animation.isPlaying)
                    return 0;
                break;
        }
        return id;
    }
}
