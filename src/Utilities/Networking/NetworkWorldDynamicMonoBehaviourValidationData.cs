/*
 * Carries the index of a dynamic network world object and writes or reads it as a fixed-width
 * 12-bit unsigned field.
 */
using UnityEngine;
using Utilities.Singletons;

namespace Utilities.Networking
{
    public struct NetworkWorldDynamicMonoBehaviourValidationData
    {
        public static void SerializeNetworkWorldDynamicObjectValidationData(BitWriter writer, NetworkWorldDynamicMonoBehaviourValidationData data)
        {
            // Twelve unsigned bits hold 0 to 4095.
            writer.Write(data.index, 12, false); // Max 4096 Objects
        }

        public static NetworkWorldDynamicMonoBehaviourValidationData DeserializeNetworkWorldDynamicObjectValidationData(BitReader reader)
        {
            // The read width must match the 12 bits written.
            return new NetworkWorldDynamicMonoBehaviourValidationData(reader.ReadInt(12, false));
        }

        public int index { get; private set; }

        public NetworkWorldDynamicMonoBehaviourValidationData(int index)
        {
            this.index = index;
        }
    }
}
