/*
 * Wraps arbitrary items in pooled wrapper objects taken from an ObjectRecycler. ObjectWrapper
 * stores the item and calls OnSetItem on every assignment. ObjectWrapperArray keeps wrappers at
 * fixed slots, while ObjectWrapperList packs them at the front of a fixed-capacity array and
 * shifts later entries down on removal. A wrapper goes back to its recycler when it is removed.
 */
using Utilities.Recycling;

public abstract class ObjectWrapper<T, U> : RecycleableObject<T> where T : ObjectWrapper<T, U>
{
    protected U _item;
    public U item
    {
        get
        {
            return _item;
        }
        set
        {
            _item = value;
            // Runs after the field is assigned, so overrides can read the new item.
            OnSetItem();
        }
    }

    protected virtual void OnSetItem()
    {
    }
}

public class ObjectWrapperArray<T, U> where T : ObjectWrapper<T, U>, new()
{
    protected ObjectRecycler<T> _wrapperRecycler;

    protected T[] _items;
    public T this[int index]
    {
        get
        {
            return _items[index];
        }
    }

    public int size
    {
        get
        {
            return _items.Length;
        }
    }

    public ObjectWrapperArray(int size)
    {
        _wrapperRecycler = new ObjectRecycler<T>();
        _items = new T[size];
    }

    public void SetItem(U item, int index)
    {
        // Returns any wrapper already in the slot to the recycler first, so replacing an item does
        // not leave a pooled wrapper stranded.
        RemoveItem(index);
        _items[index] = _wrapperRecycler.ActivateObject();
        _items[index].item = item;
    }

    public void RemoveItem(int index)
    {
        if (_items[index] == null)
            return;

        _wrapperRecycler.DeactivateObject(_items[index]);
        _items[index] = null;
    }
}

public class ObjectWrapperList<T, U> where T : ObjectWrapper<T, U>, new() where U : class
{
    protected ObjectRecycler<T> _wrapperRecycler;

    protected T[] _items;
    public T this[int index]
    {
        get
        {
            return _items[index];
        }
    }

    public int size
    {
        get
        {
            return _items.Length;
        }
    }

    protected int _count;
    public int count
    {
        get
        {
            return _count;
        }
    }

    public ObjectWrapperList(int size)
    {
        _wrapperRecycler = new ObjectRecycler<T>();
        _items = new T[size];
    }

    public void AddItem(U item)
    {
        // When the array is full the item is dropped without notice; capacity never grows past the
        // size given to the constructor.
        if (_count >= _items.Length)
            return;
        
        _items[_count] = _wrapperRecycler.ActivateObject();
        _items[_count].item = item;
        _count++;
    }

    public void RemoveItem(U item)
    {
        for (int i = 0; i < _count; i++)
        {
            // Compares references, which the class constraint on U allows; only the first match is
            // removed.
            if (_items[i].item == item)
            {
                RemoveItem(i);
                return;
            }
        }
    }

    public void RemoveItem(int index)
    {
        if (_items[index] == null)
            return;

        _wrapperRecycler.DeactivateObject(_items[index]);
        // Later wrappers then shift down one slot to keep the entries contiguous. For example,
        // removing index 1 when the count is 4 moves entries 2 and 3 to slots 1 and 2 and clears
        // slot 3.
        _count--;
        // Move all objects after this index up one
        for (int i = index; i < _count; i++)
            _items[i] = _items[i + 1];

        _items[_count] = null;
    }
}
