using UnityEngine;
using UnityEngine.UI;
public class DownLoadState : MonoBehaviour {

	// Use this for initialization
	private RectTransform RT;
	private Image image;
	void Start () {
		RT=GetComponent<RectTransform>();
		image=GetComponent<Image>();
	}
	
	// Update is called once per frame
	void Update () {
		// The image is hidden rather than the object disabled, so Update keeps checking the
		// download flag.
		if(DownSceneController.Init.IsStartDown)
		{
			image.enabled=true;
			// Spins clockwise at 180 degrees per second, independent of frame rate.
			RT.Rotate(new Vector3(0,0,-180*Time.deltaTime));
		}
		else
		{
			image.enabled=false;
		}
	}
}
