/*
 * Colors a Graphic, plus any extra Graphics in TargetGraphicList, to match the state of the
 * Selectable on the same object: disabled, highlighted while the pointer is over it, or normal.
 * The Interactable setter picks the color from the interactable flag and isPointInside. Start and
 * Update copy the Selectable's interactable flag into that setter, and the pointer handlers update
 * isPointInside and the color.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Security.Cryptography;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ColorAnim : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Graphic TargetGraphic;
    public Color NormalColor = Color.white;
    public Color HighlightedColor = Color.white;
    public Color DisabledColor = Color.white;
    [System.NonSerialized]
    public bool interactable;
    /// <summary>
    /// Setting this recolors at once: DisabledColor when false, HighlightedColor when true with the
    /// pointer inside, otherwise NormalColor. Colors are left alone while TargetGraphic is null.
    /// </summary>
    public bool Interactable
    {
        get
        {
            return this.interactable;
        }
        set
        {
            this.interactable = value;
            if (TargetGraphic != null)
            {
                if (!value)
                {
                    TargetGraphic.color = DisabledColor;
                    SetTargetGraphicListColor(DisabledColor);
                }
                else if (isPointInside)
                {
                    TargetGraphic.color = HighlightedColor;
                    SetTargetGraphicListColor(HighlightedColor);
                }
                else
                {
                    TargetGraphic.color = NormalColor;
                    SetTargetGraphicListColor(NormalColor);
                }
            }
        }
    }
    public Graphic[] TargetGraphicList;
    private bool isPointInside = false;
    private void Start()
    {
        // Requires a Selectable on the same object; without one, GetComponent returns null and
        // this line throws.
        this.Interactable = GetComponent<Selectable>().interactable;
    }

    private void SetTargetGraphicListColor(Color TempColor)
    {
        if (TargetGraphicList != null)
        {
            for (int C = 0; C < TargetGraphicList.Length; C++)
            {
                TargetGraphicList[C].color = TempColor;
            }
        }
    }

    void OnDisable()
    {
        // Disabling drops any highlight and leaves the normal or the disabled color.
        if (interactable)
        {
            TargetGraphic.color = NormalColor;
            SetTargetGraphicListColor(NormalColor);
        }
        else
        {
            TargetGraphic.color = DisabledColor;
            SetTargetGraphicListColor(DisabledColor);
        }
    }

    public void OnPointerEnter(PointerEventData EventData)
    {
        // While a press is in progress, entering counts only if the press began on this object, so
        // dragging in from elsewhere does not highlight it.
        if (EventData.eligibleForClick)
        {
            if (EventData.pointerPress == this.gameObject)
            {
                isPointInside = true;
            }
        }
        else
        {
            isPointInside = true;
        }

        if (interactable && isPointInside)
        {
            TargetGraphic.color = HighlightedColor;
            SetTargetGraphicListColor(HighlightedColor);
        }
    }

    public void OnPointerExit(PointerEventData EventData)
    {
        isPointInside = false;
        if (interactable)
        {
            TargetGraphic.color = NormalColor;
            SetTargetGraphicListColor(NormalColor);
        }
    }

    private void Update()
    {
        // Runs every frame so that changes made directly on the Selectable reach the colors; the
        // setter runs only when the flag differs.
        if (GetComponent<Selectable>() != null && GetComponent<Selectable>().interactable != Interactable)
        {
            Interactable = GetComponent<Selectable>().interactable;
        }
    }
}
