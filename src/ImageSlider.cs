/*
 * Shows an integer value as a share of a maximum. Setting either property redraws the fill width
 * and the percentage text, so Fill and ValueText must be assigned before the first set.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 进度条：显示 SliderValue / MaxValue 的比例和百分比
/// </summary>
public class ImageSlider : MonoBehaviour
{
    public RectTransform Fill;
    public Text ValueText;
    private int maxValue;
    private int sliderValue;

    public int MaxValue
    {
        get { return maxValue; }
        set { maxValue = value; Refresh(); }
    }

    public int SliderValue
    {
        get { return sliderValue; }
        set { sliderValue = value; Refresh(); }
    }

    private void Refresh()
    {
        // The ratio is clamped to 0..1, and a maximum of 0 or less shows empty. For example, 2 of
        // 3 gives a width of 0.667 and the text 66%.
        float Value = maxValue > 0 ? Mathf.Clamp01((float)sliderValue / maxValue) : 0;
        Fill.anchorMin = new Vector2(0, 0);
        Fill.anchorMax = new Vector2(Value, 1);
        Fill.offsetMin = Fill.offsetMax = new Vector2(0, 0);
        ValueText.text = Mathf.FloorToInt(Value * 100) + "%";
    }
}
