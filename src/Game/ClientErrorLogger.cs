/*
 * A static holder for one error string shared across the whole program.
 */
namespace Game
{
	public static class ClientErrorLogger
	{
		public static string error;
	}
}
