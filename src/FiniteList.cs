/*
 * A list with a fixed capacity, backed by one array allocated in the constructor. Items occupy
 * slots 0 to _count − 1. Out-of-range indexing logs a message and reads default(T) or ignores the
 * write. Adding when full is silently dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FiniteList<T> {
	public T this[int index] {
		get {
			if(index < 0 || index >= _count) {
				Debug.Log("Index out of range on finite list!");
				return default(T);
			}

			return _items[index];
		}
		set {
			if(index < 0 || index >= _count) {
				Debug.Log("Index out of range on finite list!");
				return;
			}

			_items[index] = value;
		}
	}
	public int Count {get {return _count;}}
	public int MaxCapacity {get {return _items.Length;}}

	public bool Full {get {return _items.Length == _count;}}

	protected T[] _items;
	protected int _count;

	public FiniteList(int itemCount) {
		_items = new T[itemCount];
	}

	public void Add(T item) {
		if(_count >= _items.Length) return;

		_items[_count] = item;
		_count++;
	}
	/// <summary>
	/// When the list is full, the shift starts at the last slot and overwrites it, so the final
	/// item is lost. For example, with capacity 3 holding [a,b,c], Insert(x,1) gives [a,x,b] and
	/// count stays 3.
	/// </summary>
	public void Insert(T item, int index) {
		if(index < 0 || index >= _items.Length) return;
		
		// An index at or past the current count appends at the end instead of leaving a gap.
		if(index >= _count) {
			Add(item);
			return;
		}

		for(var i = Mathf.Min(_count, _items.Length - 1); i > index; i--) {
			_items[i] = _items[i - 1];
		}
		_items[index] = item;
		_count = Mathf.Min(_count + 1, _items.Length);
	}
	public int IndexOf(T item) {
		return Array.IndexOf(_items, item, 0, _count);
	}
	public void Remove(T item) {
		var index = IndexOf(item);
		if(index < 0) return;

		RemoveAt(index);
	}
	/// <summary>
	/// Shifts later items down by one. The slot just past the new count keeps its old value.
	/// </summary>
	public void RemoveAt(int index) {
		if(index < 0 || index >= _count) return;

		_count--;
		for(var i = index; i < _count; i++) {
			_items[i] = _items[i + 1];
		}
	}
	public void Sort(Comparison<T> comparison) {
		Array.Sort(_items, 0, _count, Comparer<T>.Create(comparison));
	}
	/// <summary>
	/// Drops items from the end. An amount at or above the count empties the list.
	/// </summary>
	public void Truncate(int amount) {
		if(amount >= _count) {
			_count = 0;
			return;
		}

		_count -= amount;
	}
	public void Clear() {
		_count = 0;
	}

	public void CopyFrom(HashSet<T> hashSet) {
		hashSet.CopyTo(_items, _count);
	}
}
