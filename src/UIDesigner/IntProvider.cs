namespace UIDesigner
{
	/// <summary>
	/// A base class for providing an integer value.
	/// This allows for derived classes to provide a simple, centralized way to determine integers that may be dependent on game state.
	/// This class is an abstract derived class of SettableValueProvider, which defines a SetValue(int) method.
	/// </summary>
	public abstract class IntProvider : SettableValueProvider<int>
	{
	}
}
