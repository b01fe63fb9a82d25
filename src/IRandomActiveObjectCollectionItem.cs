using System.Collections.Generic;

/// <summary>
/// An item of a RandomActiveMonoBehaviourCollection; activeNode is its one node in the
/// collection's lists.
/// </summary>
public interface IRandomActiveObjectCollectionItem<T>
{
	LinkedListNode<T> activeNode { get; set; }
	void OnActivated();
	void OnDeactivated();
}
