/*
 * Activates randomly chosen components up to a target count. Items start in shuffled order in the
 * inactive list. Raising targetActiveObjectCount activates from the front of that list, taking the
 * first item that passes the optional validation function. DeactivateObject moves an item back
 * near the tail of the inactive list and then refills up to the target. Each item carries its own
 * LinkedListNode in activeNode, which moves between the two lists, so an item sits in at most one
 * of them. Lowering the target does not deactivate anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomActiveMonoBehaviourCollection<T> where T : MonoBehaviour, IRandomActiveObjectCollectionItem<T>
{
    public int targetActiveObjectCount
    {
        get
        {
            return _targetActiveObjectCount;
        }
        set
        {
            if (_targetActiveObjectCount == value)
            {
                return;
            }
            _targetActiveObjectCount = value;
            EvaluateActiveObjectCount();
        }
    }

    public int totalObjects
    {
        get
        {
            return _activeObjects.Count + _inactiveObjects.Count;
        }
    }

    protected LinkedList<T> _activeObjects;
    protected LinkedList<T> _inactiveObjects;
    protected int _targetActiveObjectCount;
    protected Func<T, bool> _validationFunction;

    public RandomActiveMonoBehaviourCollection(Func<T, bool> validationFunction = null)
    {
        // Gathers every loaded object of type T that Unity's FindObjectsOfType returns.
        T[] objects = UnityEngine.Object.FindObjectsOfType<T>();
        Initialize(objects, validationFunction);
    }

    public RandomActiveMonoBehaviourCollection(T[] objects, Func<T, bool> validationFunction)
    {
        Initialize(objects, validationFunction);
    }

    public void DeactivateObject(T deactivatedObject)
    {
        // An item whose node is not in the active list is ignored, so a repeated call does not run
        // OnDeactivated twice.
        if (deactivatedObject.activeNode.List != _activeObjects)
        {
            return;
        }
        _activeObjects.Remove(deactivatedObject.activeNode);
        deactivatedObject.OnDeactivated();
        // The node goes last or second to last, chosen at random, so other waiting items are
        // activated before it. Only when the inactive list was empty can it come straight back in
        // the refill below.
        if (_inactiveObjects.Count == 0)
        {
            _inactiveObjects.AddLast(deactivatedObject.activeNode);
        }
        else if (UnityEngine.Random.Range(0, 2) == 0)
        {
            _inactiveObjects.AddLast(deactivatedObject.activeNode);
        }
        else
        {
            _inactiveObjects.AddBefore(_inactiveObjects.Last, deactivatedObject.activeNode);
        }
        EvaluateActiveObjectCount();
    }

    protected void Initialize(T[] objects, Func<T, bool> validationFunction)
    {
        _validationFunction = validationFunction;

        int count = objects.Length;
        // A Fisher-Yates shuffle done in place, so the array passed in is reordered.
        while (count > 1)
        {
            int randomIndex = UnityEngine.Random.Range(0, count);
            count--;
            T swapIndex = objects[count];
            objects[count] = objects[randomIndex];
            objects[randomIndex] = swapIndex;
        }
        _activeObjects = new LinkedList<T>();
        _inactiveObjects = new LinkedList<T>();
        for (int i = 0; i < objects.Length; i++)
        {
            // Each item gets a fresh node, replacing any node it had. Nothing is activated here
            // because the target starts at 0.
            objects[i].activeNode = new LinkedListNode<T>(objects[i]);

            _inactiveObjects.AddLast(objects[i].activeNode);
        }
    }

    protected void EvaluateActiveObjectCount()
    {
        // Stops when the inactive list empties or no inactive item passes validation, so the
        // target can exceed what is ever active.
        while (_activeObjects.Count < _targetActiveObjectCount && _inactiveObjects.Count > 0)
        {
            if (!ActivateNextObject())
            {
                break;
            }
        }
    }

    protected bool ActivateNextObject()
    {
        if (_inactiveObjects.Count == 0)
        {
            return false;
        }
        // Returns false when no inactive item passes validation, which ends the refill loop.
        LinkedListNode<T> activatedNode;

        if (_validationFunction == null)
        {
            activatedNode = _inactiveObjects.First;
        }
        else
        {
            activatedNode = _inactiveObjects.First;
            while (activatedNode != null)
            {
                if (_validationFunction(activatedNode.Value))
                {
                    break;
                }
                activatedNode = activatedNode.Next;
            }
        }

        if (activatedNode == null)
        {
            return false;
        }

        _inactiveObjects.Remove(activatedNode);
        // The same node object is moved, so the item's activeNode stays valid.
        _activeObjects.AddLast(activatedNode);
        activatedNode.Value.OnActivated();
        return true;
    }
}
