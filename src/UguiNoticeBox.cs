/*
 * Shows a message in a new copy of the Resources prefab UguiNoticeBox and destroys that copy two
 * seconds later by a coroutine on the box itself; earlier boxes stay open.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 提示框: a toast that closes itself after 2 seconds.
/// </summary>
public class UguiNoticeBox : MonoBehaviour
{
    public Text MessageText;

    public static void Show(string message)
    {
        GameObject go = Instantiate(Resources.Load("UguiNoticeBox")) as GameObject;
        go.name = "UguiNoticeBox";
        UguiNoticeBox box = go.GetComponent<UguiNoticeBox>();
        box.MessageText.text = message;
        box.StartCoroutine(box.IClose());
    }

    IEnumerator IClose()
    {
        yield return new WaitForSeconds(2f);
        Destroy(gameObject);
    }
}
