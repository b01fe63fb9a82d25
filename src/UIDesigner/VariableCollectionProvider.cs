namespace UIDesigner
{
	/// <summary>
	/// A base class for providing variables.
	/// This class exposes an event that is triggered when the values are changed.
	/// </summary>
	public abstract class VariableCollectionProvider : ValueProvider<VariableCollection>
	{ }
}
