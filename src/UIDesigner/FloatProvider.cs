/*
 * Abstract base for components that supply a settable float value.
 */
namespace UIDesigner
{
	public abstract class FloatProvider : SettableValueProvider<float>
	{
		
	}
}
