/*
 * Abstract base for components that supply a settable bool value.
 */
namespace UIDesigner
{
	public abstract class BoolProvider : SettableValueProvider<bool>
	{
		
	}
}
