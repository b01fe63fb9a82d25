/*
 * Stores inputs in a fixed-size ring buffer, oldest first, so stored inputs can be read in order
 * and dropped from the front as they are acknowledged.
 */
namespace Game.TankComponents
{
	public class CachedInputStack
	{
		protected CompressedInput[] _inputs;
		protected int _startIndex;
		protected int _inputCount;



		public int inputs { get { return _inputCount; } }
		/// <summary>
		/// Index 0 is the oldest entry: with size 4 and start 3, index 1 reads slot (3+1)%4 = 0.
		/// Indexes at or past the count yield a default value.
		/// </summary>
		public CompressedInput this[int index] { get { return (index < _inputCount) ? _inputs[(_startIndex + index) % _inputs.Length] : default(CompressedInput); } }
		public bool full { get { return _inputCount >= _inputs.Length; } }



		public CachedInputStack(int inputStackSize)
		{
			_inputs = new CompressedInput[inputStackSize];
		}



		public void Add(CompressedInput input)
		{
			_inputs[(_startIndex + _inputCount) % _inputs.Length] = input;
			_inputCount++;
		}



		public void AcknowledgeFirstInput()
		{
			if (_inputCount > 0)
			{
				_startIndex = (_startIndex + 1) % _inputs.Length;
				_inputCount--;
			}
		}



		public void Clear()
		{
			_startIndex = 0;
			_inputCount = 0;
		}
	}
}
