using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 全景查看：拖动旋转天空盒，关闭后恢复界面
/// </summary>
public class UserVRController : MonoBehaviour, IDragHandler
{
    public GameObject Sky;
    public float Speed = 0.2f;

    public void OnDrag(PointerEventData eventData)
    {
        Sky.transform.Rotate(new Vector3(eventData.delta.y * Speed, -eventData.delta.x * Speed, 0));
    }

    public void Close()
    {
        Destroy(Sky);
        Destroy(gameObject);
        MenuController.Init.UICanvas.gameObject.SetActive(true);
        MenuController.Init.UICanvas.worldCamera.gameObject.SetActive(true);
    }
}
