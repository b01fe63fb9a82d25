namespace UIDesigner
{
	/// <summary>
	/// A bool variable.
	/// </summary>
	public class BoolVariable : SettableSingleVariable<bool>
	{
		public BoolVariable() : base()
		{}

		/// <summary>
		/// Starts from the editor default rather than false.
		/// </summary>
		public BoolVariable(bool defaultValue)
		{
			_value = defaultValue;
		}
	}
}
