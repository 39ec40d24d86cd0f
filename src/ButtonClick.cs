/*
 * Passes a button click on to the subscribers of ButtonOnClick together with the clicked Button;
 * with no subscribers the call does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class ButtonClick : MonoBehaviour
{


    public delegate void ButtonClickEventHandler(Button Btn);

    public event ButtonClickEventHandler ButtonOnClick;

    public void Button_Click(Button Btn)
    {
        if (ButtonOnClick != null)
        {
            ButtonOnClick(Btn);
        }
    }
}
