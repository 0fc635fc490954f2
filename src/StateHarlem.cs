/*
 * Plays "Harlem" on the zombie's own animation, not on its model's.
 */
using UnityEngine;

public class StateHarlem : BasicState
{
    public StateHarlem(Zombie target, int id)
		: base(target, id)
	{
        target.animation.Play("Harlem");
	}
}
