using UnityEngine;

/// <summary>
/// The zombie's idle state (id 0) and the base of every other state. Update returns the id of the
/// state to be in next; returning its own id stays.
/// </summary>
public class BasicState
{
    protected Zombie target;
    protected int id;

    public BasicState(Zombie target, int id)
    {
        this.target = target;
        this.id = id;
    }

    public virtual int Update()
    {
        return id;
    }

    public virtual void DoAction(string action)
    {
    }
}
