using UnityEngine;
using UnityEngine.UI;

public class TextVertical : MonoBehaviour
{
    void Start()
    {
        SetVerticalText(GetComponent<Text>().text);
    }

    public void SetVerticalText(string text)
    {
        string viewText = string.Empty;

        // Every character but the last gets a trailing newline, so "AB" becomes "A\nB"; empty text
        // stays empty.
        for (int i = 0; i < GetComponent<Text>().text.Length; i++)
        {
            if (i != (GetComponent<Text>().text.Length -1))
            {
                viewText += (GetComponent<Text>().text.Substring(i, 1) + "\n");
            }
            else
            {
                viewText += (GetComponent<Text>().text.Substring(i, 1));
            }
        }

        // Running this again splits the already stacked text, so newlines land between the earlier
        // newlines too.
        GetComponent<Text>().text = viewText;
    }
}
