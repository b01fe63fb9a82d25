/*
 * Keeps a byte seed and a System.Random built from it, so a peer that receives the seed rebuilds
 * the same random sequence.
 */
using System;
using UnityEngine;

namespace Game
{
	public class RandomObjectCollection
	{
		public RandomObjectCollection ()
		{
			// The integer overload of Range excludes its upper bound, so seeds run from 0 to 254.
			_randomSeed = (byte)UnityEngine.Random.Range (0, 255);
			_random = new System.Random (_randomSeed);
		}
		public void SerializeNetworkState (BitWriter writer)
		{
			writer.Write (_randomSeed);
		}
		public void DeserializeNetworkState (BitReader reader)
		{
			_randomSeed = reader.ReadByte ();
			// A new generator is built from the received seed, which restarts the sequence from
			// its beginning.
			_random = new System.Random (_randomSeed);

			var newSeed = UnityEngine.Random.state;
		}
		protected byte _randomSeed;
		protected System.Random _random;
	}
}
