/*
 * Opens a customer panel and posts a customerlist request for the current user. It builds one
 * button row per child of the XML reply's note element and stores each customer as {name, tel,
 * address} in Customers, naming the row by its index. A click looks the customer up by that index,
 * closes the panel and passes the array to the callback. A network error, or a reply not starting
 * with '<', closes the panel and shows an error instead.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 客户列表: the user's customers; picking one calls back with {name, tel, address}.
/// </summary>
public class CustomerViewer : MonoBehaviour
{
    public GameObject ItemBase;
    public RectTransform List;
    public Text MessageText;
    public Button CloseButton;
    private UnityAction<string[]> CallBack;
    private List<string[]> Customers = new List<string[]>();

    public static void Show(UnityAction<string[]> callback)
    {
        GameObject go = Instantiate(Resources.Load("CustomerViewer")) as GameObject;
        go.name = "CustomerViewer";
        CustomerViewer view = go.GetComponent<CustomerViewer>();
        view.CallBack = callback;
        WWWForm form = new WWWForm();
        form.AddField("a", "customerlist");
        form.AddField("username", UserDataHelper.User_Name);
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Get data...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            // The panel may have been closed while the request ran. Unity's overloaded equality
            // then makes the destroyed view compare equal to null, so the reply is dropped.
            if (view == null)
            {
                return;
            }
            // Only a reply that starts like XML is parsed; anything else is handled the same way
            // as a network failure.
            if (string.IsNullOrEmpty(WWWResult.error) && WWWResult.text.StartsWith("<"))
            {
                view.CreatItems(WWWResult.text);
            }
            else
            {
                view.Close_Click();
                UguiMessageBox.Show("Message", "Network connection error, please try again");
            }
        });
    }

    void Awake()
    {
        ItemBase.SetActive(false);
        CloseButton.onClick.AddListener(Close_Click);
    }

    private void CreatItems(string xml)
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external resources named in the reply are not fetched while it is
        // loaded.
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        foreach (XmlNode node in doc.SelectSingleNode("note").ChildNodes)
        {
            // Each child node must carry name, tel and address attributes.
            string[] customer = { node.Attributes["name"].Value, node.Attributes["tel"].Value, node.Attributes["address"].Value };
            GameObject item = Instantiate(ItemBase) as GameObject;
            // Rows are named by their index in Customers.
            item.name = Customers.Count.ToString();
            Customers.Add(customer);
            item.transform.SetParent(List, false);
            item.SetActive(true);
            item.transform.Find("NameText").GetComponent<Text>().text = "Name：" + customer[0];
            item.transform.Find("TelText").GetComponent<Text>().text = "Tel：" + customer[1];
            item.transform.Find("AddressText").GetComponent<Text>().text = "Address：" + customer[2];
            item.GetComponent<Button>().onClick.AddListener(() => Item_Click(item));
        }
        // An empty note element leaves the list empty and shows the no-customers text.
        MessageText.text = Customers.Count == 0 ? "No customers yet" : string.Empty;
    }

    public void Item_Click(GameObject Item)
    {
        // Destroy takes effect only at the end of the frame, so the lookup and callback below
        // still run on intact data.
        Close_Click();
        CallBack(Customers[int.Parse(Item.name)]);
    }
    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
