// Stand-in for the engine's UnityEngine.EventSystems: the UI base behaviour, the event system (which
// object is selected, whether a pointer is over the UI: both set by the host or a test through
// StandIn.HostInput / SetSelectedGameObject) and the pointer handler interfaces. Nothing raycasts: a
// click is a call to the handler (e.g. button.OnPointerClick(new PointerEventData(EventSystem.current))).
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake () { }
		protected virtual void OnEnable () { }
		protected virtual void Start () { }
		protected virtual void OnDisable () { }
		protected virtual void OnDestroy () { }
		public virtual bool IsActive () { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		GameObject _selected;

		static EventSystem () { StandIn.Hooks.reset += () => current = null; }

		public GameObject currentSelectedGameObject { get { return _selected; } }

		public void SetSelectedGameObject (GameObject selected) { _selected = selected; }

		public bool IsPointerOverGameObject (int pointerId) { return StandIn.HostInput.IsPointerOverUI (pointerId); }

		protected override void OnEnable () { base.OnEnable (); current = this; }
		protected override void OnDisable () { if (current == this) current = null; base.OnDisable (); }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick (PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown (PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp (PointerEventData eventData); }

	public class PointerEventData
	{
		public PointerEventData (EventSystem eventSystem) { }

		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public Vector2 position { get; set; }
		public InputButton button { get; set; }
	}
}
