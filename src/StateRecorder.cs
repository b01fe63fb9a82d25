using UnityEngine;
using Utilities.Recycling;

/// <summary>
/// The recorded states either side of a time: previousState is the latest at or before it (null
/// when none is), nextState the one after (null when previousState is the latest), and
/// normalizedTime the fraction of the way between their times.
/// </summary>
public struct StateRecorderSnapshot<T> where T : RecordedState<T>
{
	public T previousState;
	public T nextState;
	public float normalizedTime;
}

/// <summary>
/// Keeps the last capacity states in time order, reusing the oldest once full.
/// </summary>
public class StateRecorder<T> where T : RecordedState<T>, new()
{
	protected ObjectRecycler<T> _states;

	public StateRecorder(int capacity)
	{
		_states = new ObjectRecycler<T>(0, capacity);
	}

	/// <summary>
	/// A state stamped with the time, which the caller then fills in. Times must not decrease.
	/// </summary>
	public T RecordState(float time)
	{
		T state = _states.ActivateObject();
		state.time = time;
		return state;
	}

	public void Clear()
	{
		_states.DeactivateAll();
	}

	public StateRecorderSnapshot<T> FindStatesAtTime(float time)
	{
		var snapshot = default(StateRecorderSnapshot<T>);

		var node = _states.lastActiveNode;
		while (node != null && node.Value.time > time)
		{
			node = node.Previous;
		}

		if (node == null)
		{
			return snapshot;
		}

		snapshot.previousState = node.Value;
		if (node.Next != null)
		{
			snapshot.nextState = node.Next.Value;
			snapshot.normalizedTime = Mathf.InverseLerp(snapshot.previousState.time, snapshot.nextState.time, time);
		}

		return snapshot;
	}
}
