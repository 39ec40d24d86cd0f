// Host side of the UI stand-in (not Unity API): pointer and drag delivery as the EventSystem would do it, dropdown
// captions, and the end-of-frame layout pass and camera renders.
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class StandIn
    {
        static readonly bool uiHooked = HookUI();
        /// <summary>The object the host's pointer is over (after its enter, until its exit).</summary>
        internal static GameObject PointerOver;
        static GameObject pointerPress;
        static Vector2 pointerPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);

        static bool HookUI()
        {
            RectTransform.ChildrenChanged += LayoutRebuilder.MarkControllersOn;
            RectTransform.GeometryChanged += rt => LayoutRebuilder.MarkControllersOn(rt);
            EndOfFrame += UIEndOfFrame;
            OnReset += () => { LayoutRebuilder.Clear(); PointerOver = pointerPress = null; RenderTexture.active = null; };
            return true;
        }

        /// <summary>End of frame: the layout pass, then every enabled Camera with a target texture renders.</summary>
        internal static void UIEndOfFrame()
        {
            LayoutRebuilder.RunPass();
            Camera.RenderAll();
        }

        static PointerEventData NewPointerData() => new PointerEventData(EventSystem.current)
        {
            position = pointerPosition, pointerPress = pointerPress, eligibleForClick = pointerPress != null
        };

        static bool Below(GameObject a, GameObject root) => a != null && root != null && a.transform.IsChildOf(root.transform);

        /// <summary>Sends one pointer event to go as Unity's EventSystem would: enter/exit go and its parents (not the
        /// parents shared with the object entered before), down/click to the first handler from go upwards (a click
        /// on a Button calls onClick when interactable, on a Toggle flips it), up to the object pressed. up does not click.</summary>
        public static void Pointer(GameObject go, string kind)
        {
            if (go == null) throw new ArgumentNullException(nameof(go));
            var e = NewPointerData();
            switch (kind)
            {
                case "enter":
                    if (PointerOver != null && PointerOver != go) Pointer(PointerOver, "exit");
                    for (var t = go.transform; t != null; t = t.parent)
                        ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerEnterHandler);
                    PointerOver = go;
                    break;
                case "exit":
                    for (var t = go.transform; t != null; t = t.parent)
                        ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerExitHandler);
                    if (PointerOver == go || Below(PointerOver, go)) PointerOver = null;
                    break;
                case "down":
                    e.eligibleForClick = true;
                    pointerPress = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                    break;
                case "up":
                    ExecuteEvents.Execute(pointerPress ?? go, e, ExecuteEvents.pointerUpHandler);
                    pointerPress = null;
                    break;
                case "click":
                    e.pointerPress = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                    e.eligibleForClick = true;
                    ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerClickHandler);
                    break;
                default:
                    throw new ArgumentException($"pointer event '{kind}': expected enter, exit, down, up or click");
            }
        }

        /// <summary>A drag on go by (dx, dy): begin-drag (delta = the first step, for the direction), five drag steps
        /// whose deltas total (dx, dy), and end-drag, sent to the first drag handler from go upwards.</summary>
        public static void Drag(GameObject go, float dx, float dy)
        {
            if (go == null) throw new ArgumentNullException(nameof(go));
            var target = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (target == null) { Log($"drag: nothing at {go.name} handles drags"); return; }
            var e = NewPointerData();
            e.eligibleForClick = false;
            const int steps = 5;
            var start = pointerPosition;
            e.delta = new Vector2(dx, dy) / steps;
            ExecuteEvents.Execute(target, e, ExecuteEvents.beginDragHandler);
            for (int i = 1; i <= steps; i++)
            {
                var pos = start + new Vector2(dx, dy) * (i / (float)steps);
                e.delta = pos - e.position;
                e.position = pos;
                ExecuteEvents.Execute(target, e, ExecuteEvents.dragHandler);
            }
            ExecuteEvents.Execute(target, e, ExecuteEvents.endDragHandler);
        }

        /// <summary>Selects the option with that text, adding it when missing; the caption shows it.</summary>
        public static void SetDropdownCaption(Dropdown d, string text)
        {
            int i = d.options.FindIndex(o => o.text == text);
            if (i < 0) { d.options.Add(new Dropdown.OptionData(text)); i = d.options.Count - 1; }
            if (d.value == i) d.RefreshShownValue(); else d.value = i;
        }
    }
}
