/*
 * Keeps a paving entry's height and product numbering in step with its product list. Each frame it
 * compares the list's height with the last one seen. On a change it numbers the products from 1,
 * hides the divider line on the last product only, and sets the entry's minimum layout height to
 * match.
 */
using UnityEngine;
using UnityEngine.UI;

public class PavingItem : MonoBehaviour 
{
    /// <summary>
    /// Starts at 0, so the first frame with a non-zero list height triggers the update.
    /// </summary>
    float Height;

    void Update()
    {
        float ListHeight = transform.FindChild("ProductList").GetComponent<RectTransform>().sizeDelta.y;
        if (ListHeight != Height)
        {
            for (int i = 0; i < transform.FindChild("ProductList").childCount; i++)
            {
                transform.FindChild("ProductList").GetChild(i).FindChild("Num/Text").GetComponent<Text>().text = (i + 1).ToString();
                if (i == transform.FindChild("ProductList").childCount - 1)
                {
                    transform.FindChild("ProductList").GetChild(i).transform.FindChild("Line").gameObject.SetActive(false);
                }
                else
                {
                    transform.FindChild("ProductList").GetChild(i).transform.FindChild("Line").gameObject.SetActive(true);
                }
            }
            GetComponent<LayoutElement>().minHeight = ListHeight;
            Height = ListHeight;
        }
    }
}
