namespace Game.UI
{
    /// <summary>
    /// Manages a map indicator and its name.
    /// </summary>
    public class MapIndicator : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Text for control point name.
        /// </summary>
        public UnityEngine.UI.Text controlPointNameText;
        /// <summary>
        /// Cached transform of this map indicator.
        /// </summary>
        public UnityEngine.Transform transform { get; protected set; }

        protected void Awake()
        {
            // The transform is cached because this property hides Component.transform.
            transform = GetComponent<UnityEngine.Transform>();
        }

        /// <summary>
        /// Sets the name of the control point this map indicator represents.
        /// </summary>
        public void UpdateName(string controlPointName)
        {
            // The text component must be assigned, including on teammate markers.
            controlPointNameText.text = controlPointName;
        }
    }
}
