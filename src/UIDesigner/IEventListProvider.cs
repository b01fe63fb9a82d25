namespace UIDesigner
{
	/// <summary>
	/// An object holding an event list that an EventReference can point to.
	/// </summary>
	public interface IEventListProvider
	{
		EventList events { get; }
	}
}
