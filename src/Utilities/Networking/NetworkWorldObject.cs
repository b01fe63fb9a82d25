/*
 * The public abstract base for networked plain objects; it adds nothing to NetworkWorldId's
 * internal type.
 */
using UnityEngine;

namespace Utilities.Networking
{
    public abstract class NetworkWorldObject : NetworkWorldId.NetworkWorldObjectInternal
    {
    }
}
