// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem and the event data; pointer input comes from the host (StandIn.Pointer/Drag).

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; the lifecycle methods are virtual, as in Unity.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        /// <summary>The active event system; a scene without one gets a root object "EventSystem" on first use, as Unity scenes carry one.</summary>
        public static EventSystem current =>
            s_Current != null && s_Current.isActiveAndEnabled ? s_Current : s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerPress { get; set; }
        public bool eligibleForClick { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }
}
