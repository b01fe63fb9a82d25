/*
 * Snapshot of one weapon's firing state, with its timers stored in whole milliseconds, plus a
 * bit-packed wire format. Serialize and Deserialize must keep the same field order and widths.
 */
using Utilities.Networking;

namespace Game.TankComponents
{
	public struct WeaponNetworkState
	{
		/// <summary>
		/// Two bits fit four states; the muzzle field fits indices 0 to 3.
		/// </summary>
		public const int stateBits = 2;
		public const int muzzleIndexBits = 2;

		public WeaponState state;
		public byte shotNumber;
		public ushort currentStateTimeMS;
		public ushort nextShotCooldownMS;
		public ushort nextReloadCooldownMS;
		public byte muzzleIndex;

		public static void Serialize(BitWriter writer, WeaponNetworkState state)
		{
			writer.Write((int)state.state, stateBits, false);
			writer.Write(state.shotNumber);
			writer.Write(state.currentStateTimeMS);
			writer.Write(state.nextShotCooldownMS);
			writer.Write(state.nextReloadCooldownMS);
			writer.Write(state.muzzleIndex, muzzleIndexBits);
		}

		public static WeaponNetworkState Deserialize(BitReader reader)
		{
			return new WeaponNetworkState
			{
				state = (WeaponState)reader.ReadInt(stateBits, false),
				shotNumber = reader.ReadByte(),
				currentStateTimeMS = reader.ReadUShort(),
				nextShotCooldownMS = reader.ReadUShort(),
				nextReloadCooldownMS = reader.ReadUShort(),
				muzzleIndex = reader.ReadByte(muzzleIndexBits)
			};
		}

		/// <summary>
		/// Converts milliseconds to seconds, so 1500 becomes 1.5.
		/// </summary>
		public float currentStateTime { get { return currentStateTimeMS * 0.001f; } }
		public float nextShotCooldown { get { return nextShotCooldownMS * 0.001f; } }
		public float nextReloadCooldown { get { return nextReloadCooldownMS * 0.001f; } }
	}
}
