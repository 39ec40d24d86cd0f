/*
 * Re-raises a click on its object as OnClick with that object, and the Toggle's value changes as
 * OnToggleValueChange with the Toggle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 点击与 Toggle 值改变事件
/// </summary>
public class UIEvent : MonoBehaviour, IPointerClickHandler
{
    public event UnityAction<GameObject> OnClick;
    private UnityAction<Toggle> ToggleValueChange;
    private bool ToggleHooked;

    public event UnityAction<Toggle> OnToggleValueChange
    {
        add
        {
            // 仅在有订阅时才取 Toggle，点击类对象不需要 Toggle
            if (!ToggleHooked)
            {
                // The flag adds the Toggle listener once, however many handlers subscribe.
                // Removing handlers leaves that listener in place.
                ToggleHooked = true;
                // Only objects that get a toggle subscriber need a Toggle component.
                Toggle Tog = GetComponent<Toggle>();
                Tog.onValueChanged.AddListener((bool IsOn) =>
                {
                    if (ToggleValueChange != null)
                    {
                        ToggleValueChange(Tog);
                    }
                });
            }
            ToggleValueChange += value;
        }
        remove { ToggleValueChange -= value; }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnClick != null)
        {
            OnClick(gameObject);
        }
    }
}
