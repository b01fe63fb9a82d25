/*
 * Base for recyclable state records, adding one float, time, to RecycleableObject.
 */
using Utilities.Recycling;

public class RecordedState<T> : RecycleableObject<T> where T : RecordedState<T>
{
    public float time;
}
