/*
 * Re-raises a Toggle's value changes as ValueChange, and raises LongPress once when the pointer
 * stays down for one second.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Toggle 值改变与长按（按下 1 秒）事件
/// </summary>
public class ToggleValueChange : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public delegate void ToggleValueChangeEventHandler(Toggle Tog);
    public event ToggleValueChangeEventHandler ValueChange;
    public event ToggleValueChangeEventHandler LongPress;
    private Toggle Tog;
    /// <summary>
    /// A value of -1 means no press is pending, and Update measures the hold against Time.time.
    /// </summary>
    private float DownTime = -1;

    void Awake()
    {
        Tog = GetComponent<Toggle>();
        Tog.onValueChanged.AddListener((bool IsOn) =>
        {
            if (ValueChange != null)
            {
                ValueChange(Tog);
            }
        });
    }

    void Update()
    {
        if (DownTime >= 0 && Time.time - DownTime >= 1f)
        {
            // This is reset before raising, so one press fires LongPress only once even if the
            // pointer stays down.
            DownTime = -1;
            if (LongPress != null)
            {
                LongPress(Tog);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        DownTime = Time.time;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        DownTime = -1;
    }
}
