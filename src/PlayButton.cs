/*
 * Receives pointer press and release events on its UI object through explicit interface
 * implementations whose bodies are empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class PlayButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public TweenVisibleBase menu;
    public float menuShowDelay = 3;

    void IPointerDownHandler.OnPointerDown(PointerEventData data)
    {
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData data)
    {
    }
}
