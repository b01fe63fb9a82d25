/*
 * A red zone sector's state: open, closing or closed.
 */
namespace Game
{
	public enum RedzoneSectorState
	{
		Open,
		Closing,
		Closed
	}
}
