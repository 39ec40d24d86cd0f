/*
 * Shows a speech-input panel loaded from Resources and starts listening at once. The recognizer is
 * given this object's name and the method name ASRResult, and sends its text back by calling that
 * method. A non-empty result goes into the InputField passed to Show and the panel destroys
 * itself; an empty one keeps the panel open for another try.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 语音识别: listens through the speech recognizer and writes the sentence into the InputField.
/// </summary>
public class ASRController : MonoBehaviour
{
    public Text MessageText;
    public Button ListenButton;
    public Button CanelButton;
    private InputField CallBackField;

    public static void Show(InputField callBackField)
    {
        GameObject go = Instantiate(Resources.Load("ASRController")) as GameObject;
        // The recognizer finds this object by this name when it replies, because Listen_Click
        // passes gameObject.name to it.
        go.name = "ASRController";
        ASRController view = go.GetComponent<ASRController>();
        view.CallBackField = callBackField;
        view.Listen_Click();
    }

    void Awake()
    {
        ListenButton.onClick.AddListener(Listen_Click);
        CanelButton.onClick.AddListener(Canel_Click);
    }

    /// <summary>
    /// 开始识别: the recognizer answers through ASRResult.
    /// </summary>
    public void Listen_Click()
    {
        MessageText.text = "Please speak...";
        AndroidJavaClass recognizer = new AndroidJavaClass("com.standin.speech.Recognizer");
        recognizer.CallStatic("StartListening", gameObject.name, "ASRResult");
    }

    void ASRResult(string Result)
    {
        if (string.IsNullOrEmpty(Result))
        {
            MessageText.text = "Nothing was recognized, please try again";
            return;
        }
        CallBackField.text = Result;
        Canel_Click();
    }

    public void Canel_Click()
    {
        Destroy(gameObject);
    }
}
