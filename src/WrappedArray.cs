using UnityEngine;

/// <summary>
/// 	A simple class to store a buffer of items i.e. inputs in the recent past. Wraps back round to start when more items are added to the buffer
/// than it's size.
/// </summary>
public class WrappedArray<T>
{
	protected T[] _items;

	protected T _defaultValue;

	public int currentIndex { get; protected set; }

	/// <summary>
	/// 	Get an item at a specified index.
	/// </summary>
	/// <param name="index">Index.</param>
	public T this[int index]
	{
		get {
			return _items[index];
		}
	}

	/// <summary>
	/// 	Current item in the array
	/// </summary>
	public T currentItem
	{
		get {
			if (currentIndex < 0)
			{
				return _defaultValue;
			}

			return _items[currentIndex];
		}
	}
	
	public bool currentItemValid {
		get {
			return currentIndex >= 0;
		}
	}

	/// <summary>
	/// 	Initializes a new instance of the <see cref="WrappedArray`1"/> class.
	/// </summary>
	/// <param name="size">Length of the array.</param>
	public WrappedArray(int size, T defaultValue)
	{
		_items = new T[size];
		_defaultValue = defaultValue;
		// -1 marks the buffer as empty, so the first Add writes slot 0.
		currentIndex = -1;
	}

	/// <summary>
	/// 	Adds an item to this instance
	/// </summary>
	public virtual void Add(T item) {
		currentIndex = WrapIndex(currentIndex + 1);
		_items[currentIndex] = item;
	}

	/// <summary>
	/// 	Clear this instance.
	/// </summary>
	public virtual void Clear() {
		// Stored items stay in the array and remain readable through the indexer; only currentItem
		// falls back to the default.
		currentIndex = -1;
	}

	/// <summary>
	/// 	Returns a wrapped index, should the index be out of bounds of the array.
	/// </summary>
	/// <returns>The valid index in the length of the array.</returns>
	/// <param name="index">Index.</param>
	protected int WrapIndex(int index) {
		// Same as index % Length for index >= 0; with Length 4, index 5 gives 5 - 4 = 1. A size of
		// 0 makes Add throw DivideByZeroException.
		return index - ((index/_items.Length) * _items.Length);
	}
}
