/*
 * Holds the tiling screen's bottom bar, reachable through the static UIObject. It closes the
 * irregular, combination and pinhua modes by turning off their toggle in BottomList and hiding
 * their panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 配砖界面底部工具栏：铺贴方式（常规、不规则、组合、拼花）
/// </summary>
public class UIController : MonoBehaviour
{
    public static UIController UIObject;
    /// <summary>
    /// 选择区域模式
    /// </summary>
    public Toggle IsSelect;
    public GameObject BottomBlocker;
    public GameObject BottomMiddle;
    /// <summary>
    /// 子对象 Convention、Irregular、Combination、Pinhua 各带一个 Toggle
    /// </summary>
    public Transform BottomList;
    public GameObject IrregularPanel;
    public GameObject CombinationPanel;
    public GameObject PinhuaPanel;

    void Awake()
    {
        UIObject = this;
    }

    public void Irregular_Canel()
    {
        CanelMode("Irregular", IrregularPanel);
    }

    public void Pinhua_Canel()
    {
        CanelMode("Pinhua", PinhuaPanel);
    }

    public void Combination_Canel()
    {
        CanelMode("Combination", CombinationPanel);
    }

    private void CanelMode(string Mode, GameObject Panel)
    {
        // Find looks up a direct child by name, so BottomList's children must keep these names;
        // for a name it lacks, Find returns null.
        BottomList.Find(Mode).GetComponent<Toggle>().isOn = false;
        Panel.SetActive(false);
    }
}
