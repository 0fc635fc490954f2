/*
 * Runs the zombie as a state machine. Each Update first stores the animator's layer-0 state info
 * for the states to read. It then asks the current state for the next id and swaps in a new state
 * object when that id differs from stateId. SetState maps ids 1 to 11 to their state classes and
 * any other id to BasicState.
 */
using UnityEngine;

public class Zombie : MonoBehaviour
{
    public Animator animator;
    public GameObject model;
    public GameObject[] Tools;

    // Shared with the states: their timer and the animator state read at the top of each Update.
    public float time;
    public AnimatorStateInfo currentBaseState;

    internal BasicState state;
    private int stateId;

    void Start()
    {
        SetState(0);
    }

    void Update()
    {
        currentBaseState = animator.GetCurrentAnimatorStateInfo(0);
        int nextId = state.Update();
        if (nextId != stateId)
            SetState(nextId);
    }

    /// <summary>
    /// Called by the scene's buttons.
    /// </summary>
    public void SetState(int id)
    {
        // stateId is updated before the switch, so the next Update compares against the new id; a
        // fresh state object is built even when the id is unchanged.
        stateId = id;
        switch (id)
        {
            case 1: state = new StateAction(this, id); break;
            case 2: state = new StateListening(this, id); break;
            case 3: state = new StateArni(this, id); break;
            case 4: state = new StateBanana(this, id); break;
            case 5: state = new StateDance(this, id); break;
            case 6: state = new StateFlag(this, id); break;
            case 7: state = new StateHarlem(this, id); break;
            case 8: state = new StateItch(this, id); break;
            case 9: state = new StateMoney(this, id); break;
            case 10: state = new StateSlapLeft(this, id); break;
            case 11: state = new StateSlapRight(this, id); break;
            default: state = new BasicState(this, id); break;
        }
    }

    public void DoAction(string action)
    {
        state.DoAction(action);
    }
}
