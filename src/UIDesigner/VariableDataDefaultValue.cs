namespace UIDesigner
{
	/// <summary>
	/// Baseline variable data class for variables that have a default value.
	/// </summary>
	public class VariableDataDefaultValue : VariableData
	{}
}
