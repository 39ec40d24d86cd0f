/*
 * Panel that gets an image from the album or the camera and passes it to TransFormController with
 * the arguments 300 and 300. The result is JPEG-encoded and uploaded with the current user's name.
 * The server's text reply goes to the caller's callback, and then the panel is destroyed. The box
 * slides up when the panel starts and slides down before Close destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ImageSearchController : MonoBehaviour {
    public RectTransform Box;
    public GameObject CameraBtn;
    private UnityEngine.Events.UnityAction<string> CallBack;

    public static void Show(UnityEngine.Events.UnityAction<string> _callback ) {
        var GoImageSearch = GameObject.Instantiate(Resources.Load("ImageSearchCanvas")) as GameObject;
        GoImageSearch.GetComponent<ImageSearchController>().CallBack = _callback;
    }

    void Start() {
        // Slides the box to y = 0 over 0.3 s once the panel is active.
        Box.DOAnchorPosY(0f, 0.3f);
    }
    public void Album( GameObject go ) {

        ImageViewer.GetImageForPhoto(new UnityEngine.Events.UnityAction<Texture2D>((Texture2D  Tex ) =>
        {
            if (Tex!=null)
            {
                // A null texture means the picker returned nothing usable, so only a message is
                // shown and the panel stays open.
                SuccessGetImage(Tex);
            }
            else
            {
                UguiMessageBox.Show("Message", "Image acquisition failure");
            }

            return;
        }),go);
    }

    public void Camera() {
        ImageViewer.GetImageForCamera(new UnityEngine.Events.UnityAction<Texture2D>((Texture2D Tex) =>
        {
            if (Tex != null)
            {
                SuccessGetImage(Tex);
            }
            else
            {
                UguiMessageBox.Show("Message", "Image acquisition failure");
            }

            return;
        }));
    }

    public void Close() {
        Box.DOAnchorPosY( -100f, 0.3f ).OnComplete( () => {
            Destroy( this.gameObject );
        } );
    }


    void SuccessGetImage(Texture2D Tex)
    {
        TransFormController.Show(Tex,new UnityEngine.Events.UnityAction<Texture2D>((Texture2D ResultTexture)=> { 
       
            WWWForm message = new WWWForm();
            message.AddField("a", "PubSeaImg");
            message.AddField("username", UserDataHelper.User_Name);
            // Encodes at the highest JPEG quality, 100, before upload.
            message.AddBinaryData("file", ResultTexture.EncodeToJPG(100));

            var NetworkObject = new WWW(GlobalClass.NetworkApi, message);
            UguiWaitingBox.Show("Search...", NetworkObject, new UnityEngine.Events.UnityAction<WWW>( (WWWResult) => { 
                    UguiWaitingBox.Close();
                    if (string.IsNullOrEmpty(WWWResult.error))
                {
                    Debug.Log(WWWResult.text);
                    CallBack?.Invoke(WWWResult.text);
                    // On success the panel is destroyed at once, without the slide-out. On failure
                    // it stays open so the user can try again.
                    Destroy(this.gameObject);
                }
                else
                {
                    UguiMessageBox.Show("Message", "Server connection failure");
                }
                return;
            }));
        }), 300, 300);
    }
}
