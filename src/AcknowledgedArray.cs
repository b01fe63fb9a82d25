/// <summary>
/// A bounded queue over the wrapped array. Add passes items to the base class and returns false
/// once count reaches the array length. AcknowledgeLastItem advances currentAcknowledgedIndex by
/// one slot through WrapIndex and decrements count. An index of -1, set at construction and by
/// Clear, means nothing is acknowledged yet, so the current item is the default value.
/// </summary>
public class AcknowledgedArray<T> : WrappedArray<T>
{
	public int currentAcknowledgedIndex { get; protected set; }
	public int count { get; protected set; }
	public T currentAcknowledgedItem
	{
		get
		{
			if (currentAcknowledgedIndex < 0)
			{
				return _defaultValue;
			}
			else
			{
				return _items[currentAcknowledgedIndex];
			}
		}
	}

	public bool currentAcknowledgedItemValid { get { return currentAcknowledgedIndex >= 0; } }

	public AcknowledgedArray(int size, T defaultValue) : base(size, defaultValue)
	{
		this.currentAcknowledgedIndex = -1;
	}

	public bool Add(T item)
	{
		if (count >= _items.Length)
		{
			return false;
		}
		
		base.Add(item);
		count++;

		return true;
	}

	public override void Clear()
	{
		base.Clear();

		this.currentAcknowledgedIndex = -1;
		this.count = 0;
	}

	public bool AcknowledgeLastItem()
	{
		if (count == 0)
		{
			return false;
		}

		currentAcknowledgedIndex = WrapIndex(currentAcknowledgedIndex + 1);
		count--;

		return true;
	}
}
