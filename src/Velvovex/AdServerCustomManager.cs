using UnityEngine;

namespace Velvovex
{
    /// <summary>
    /// The object that AdServer runs its coroutines on and sends its AdServer_On... messages to.
    /// </summary>
    public class AdServerCustomManager : MonoBehaviour
    {
    }
}
