/*
 * Toggles a menu panel from a floating button and keeps the last awakened instance in Init.
 * Through Init, the static Hide can close the menu and hide the whole button from anywhere.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 悬浮按钮: a floating button that opens and closes its menu.
/// </summary>
public class FloatingController : MonoBehaviour
{
    private static FloatingController Init;
    public Button FloatingButton;
    public GameObject MenuPanel;

    void Awake()
    {
        Init = this;
        MenuPanel.SetActive(false);
        FloatingButton.onClick.AddListener(Floating_Click);
    }

    public void Floating_Click()
    {
        MenuPanel.SetActive(!MenuPanel.activeSelf);
    }

    public static void Hide()
    {
        if (Init != null)
        {
            Init.MenuPanel.SetActive(false);
            Init.gameObject.SetActive(false);
        }
    }
}
