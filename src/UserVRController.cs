/*
 * Closes the panorama view: destroys the sky and itself, then reactivates the menu's UI canvas and
 * its camera.
 */
using UnityEngine;

/// <summary>
/// 全景查看：关闭后恢复界面
/// </summary>
public class UserVRController : MonoBehaviour
{
    public GameObject Sky;

    public void Close()
    {
        Destroy(Sky);
        Destroy(gameObject);
        MenuController.Init.UICanvas.gameObject.SetActive(true);
        MenuController.Init.UICanvas.worldCamera.gameObject.SetActive(true);
    }
}
