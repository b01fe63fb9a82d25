/*
 * Button that opens url through Application.OpenURL after the base click handling on each pointer
 * click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.UI
{
    public class URLButton : Button
    {
        public string url;

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            Application.OpenURL(url);
        }
    }
}
