/*
 * The public abstract base for networked MonoBehaviours; it adds nothing to NetworkWorldId's
 * internal type.
 */
using UnityEngine;

namespace Utilities.Networking
{
    public abstract class NetworkWorldMonoBehaviour : NetworkWorldId.NetworkWorldMonoBehaviourInternal
    {

    }
}
