/*
 * Shows an image-captcha panel for either a phone number or a user name, fetches the captcha image
 * from the network API, and posts the typed code to request an SMS. A non-empty UserName selects
 * the name fields for refresh, retry and submit; otherwise the country code and phone fields are
 * used. Text replies are split on '*'. A "-1" reply carries a message to show; a "1" reply carries
 * a value that is passed to the caller's callback before the panel destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageCodeView : MonoBehaviour
{
    /// <summary>
    /// These default to empty strings; an empty UserName is what sends every request down the phone
    /// path.
    /// </summary>
    private string PhoneNumber = string.Empty;
    private string CountryCode = string.Empty;
    private string UserName = string.Empty;
    private UnityEngine.Events.UnityAction<string> CallBack;
    public RawImage CodeImage;
    public InputField CodeInputField;
    public GameObject Loading;

    public static void Show(string countryCode, string phoneNumber, UnityEngine.Events.UnityAction<string> _callback)
    {
        var ImageCode = GameObject.Instantiate(Resources.Load("ImageCodeCanvas")) as GameObject;
        ImageCode.name = "ImageCodeCanvas";
        // The fields must be set before the fetch starts, because the coroutine reads them
        // synchronously up to its first yield.
        ImageCode.GetComponent<ImageCodeView>().CallBack = _callback;
        ImageCode.GetComponent<ImageCodeView>().CountryCode = countryCode;
        ImageCode.GetComponent<ImageCodeView>().PhoneNumber = phoneNumber;
        ImageCode.GetComponent<ImageCodeView>().GetPhoneImage();
    }

    public static void Show(string userName, UnityEngine.Events.UnityAction<string> _callback)
    {
        var ImageCode = GameObject.Instantiate(Resources.Load("ImageCodeCanvas")) as GameObject;
        ImageCode.name = "ImageCodeCanvas";
        ImageCode.GetComponent<ImageCodeView>().CallBack = _callback;
        ImageCode.GetComponent<ImageCodeView>().UserName = userName;
        ImageCode.GetComponent<ImageCodeView>().GetUserImage();
    }

    private void GetPhoneImage()
    {
        StartCoroutine(IGetPhoneImage());
    }
    private void GetUserImage()
    {
        StartCoroutine(IGetUserImage());
    }
    IEnumerator IGetPhoneImage()
    {

        // The old image is hidden and the spinner shown, so a refresh never displays a stale
        // captcha.
        CodeImage.texture = null;
        CodeImage.gameObject.SetActive(false);
        Loading.SetActive(true);
        var message = new WWWForm();
        message.AddField("a", "verify");
        message.AddField("coutrycode", CountryCode);
        message.AddField("tel", PhoneNumber);

        var NetworkObject = new WWW(GlobalClass. NetworkApi, message);
        yield return NetworkObject;
        if (string.IsNullOrEmpty(NetworkObject.error))
        {
            // "-1*message" is the server's refusal; any other response is the captcha image.
            string[] Results = NetworkObject.text.Split('*');
            if (Results[0] == "-1")
            {
                UguiMessageBox.Show("Message", Results[1]);
                Loading.SetActive(false);
            }
            else
            {
                CodeImage.texture = NetworkObject.textureNonReadable;
                CodeImage.gameObject.SetActive(true);
                Loading.SetActive(false);
            }
        }
        else
        {
            // The image stays hidden after a network error; Reset can fetch it again.
            UguiMessageBox.Show("Message", "Network connection error, please click on 【Change】 to retrieve");

        }
    }
    IEnumerator IGetUserImage()
    {

        CodeImage.texture = null;
        CodeImage.gameObject.SetActive(false);
        Loading.SetActive(true);
        var message = new WWWForm();
        message.AddField("a", "verify");
        message.AddField("name", UserName);
        Debug.Log(UserName);
        var NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        yield return NetworkObject;
        if (string.IsNullOrEmpty(NetworkObject.error))
        {
            // The name flow detects the captcha by the PNG content type rather than by parsing
            // text. For any other reply, "-1" shows the server message, and any other text shows a
            // generic failure.
            if (NetworkObject.responseHeaders["CONTENT-TYPE"] == "image/png")
            {
                CodeImage.texture = NetworkObject.textureNonReadable;
                CodeImage.gameObject.SetActive(true);
                Loading.SetActive(false);
            }
            else
            {
                string[] Results = NetworkObject.text.Split('*');
                if (Results[0] == "-1")
                {
                    UguiMessageBox.Show("Message", Results[1]);
                    CodeImage.gameObject.SetActive(false);
                    Loading.SetActive(false);
                }
                else
                {
                    UguiMessageBox.Show("Message", "Load failed, please try again");
                }

            }

        }
        else
        {
            UguiMessageBox.Show("Message", "Network connection error, please click on 【Change】 to retrieve");
        }
    }

    public void Reset()
    {
        // Chooses the same identity that was used to fetch the current image.
        if (UserName != string.Empty)
        {
            StartCoroutine(IGetUserImage());
        }
        else
        {
            StartCoroutine(IGetPhoneImage());
        }
    }

    public void Sumbit()
    {
        // Empty input is rejected locally, and no request is sent.
        if (CodeInputField.text != string.Empty)
        {

            var message = new WWWForm();
            message.AddField("a", "sendsms");



            // The identity fields must match the ones used to fetch the captcha being answered.
            if (UserName != string.Empty)
            {
                message.AddField("name", UserName);
               
            }
            else
            {
                message.AddField("coutrycode", CountryCode);
                message.AddField("tel", PhoneNumber);
            
            }
            message.AddField("verify", CodeInputField.text);
            message.AddField("brandid", UserDataHelper.Brand);
            var NetworkObject = new WWW(GlobalClass. NetworkApi, message);
            // The waiting box follows the request and calls this handler when it completes.
            UguiWaitingBox.Show("Waiting...", NetworkObject, new UnityEngine.Events.UnityAction<WWW>((WWWResult) =>
            {
                UguiWaitingBox.Close();
                if (string.IsNullOrEmpty(WWWResult.error))
                {


                    string[] Results = WWWResult.text.Split('*');
                    switch (Results[0])
                    {

                        // Once the user dismisses the refusal message, a fresh captcha is fetched
                        // for the same identity.
                        case "-1":
                            UguiMessageBox.Show("Message", Results[1], UguiMessageButtonStyle.Ok, new UguiMessageBox.MessageBoxButtonEventArgs((UguiMessageButton Ubtn) =>
                            {


                                if (UserName != string.Empty)
                                {
                                    StartCoroutine(IGetUserImage());
                                }
                                else
                                {
                                    StartCoroutine(IGetPhoneImage());
                                }

                            }));

                            break;
                        // Example: reply "1*abc" splits into ["1","abc"], so the callback receives
                        // "abc" before the panel closes. Codes other than "-1" and "1" leave the
                        // panel open with nothing shown.
                        case "1":
                            CallBack.Invoke(Results[1]);
                            Close();
                            break;
                    }


                }
                else
                {
                    UguiMessageBox.Show("Message", "Network error, please try again");
                }
            }));


        }
        else
        {
            UguiMessageBox.Show("Message", "Please enter graphical content");
        }
    }
    public void Clear()
    {
        CodeInputField.text = string.Empty;
    }

    public void Close()
    {
        Destroy(this.gameObject);
    }
}
