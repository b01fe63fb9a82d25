// Stand-in for the engine's UnityEngine.Assertions and UnityEngine.Diagnostics namespaces: the code only
// imports them (Assert is aliased, never called), so each holds one empty type of the engine's name.
namespace UnityEngine.Assertions
{
	public static class Assert { }
}

namespace UnityEngine.Diagnostics
{
	public static class Utils { }
}
