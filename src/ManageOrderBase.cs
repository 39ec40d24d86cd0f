/*
 * Holds and displays one order in the admin list. SetOrderInformation stores the order's values in
 * public fields and writes them into the item's child labels, and Clear empties both.
 * ManageOrderAdmin reads these public fields to fill its detail panel when the item is opened, so
 * they must be set before the item can be shown in detail. Child controls are looked up on first
 * use, so either method can be called first.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManageOrderBase : MonoBehaviour {
    private Text OrderNumberText;
    private Text OrderTimeText;
    private Text OrderWayText;
    private Text OrderTotalText;
    private Text OrderPayText;
    private Text CustomerNameText;
    private Text CustomerPhoneText;
    private Text CustomerAddressText;
    private Text OrderStateText;
    private Image OrderImage;

    /// <summary>
    /// Public values read by ManageOrderAdmin.GetOrderInformation; OrderWay holds the translated
    /// text, not the raw code.
    /// </summary>
    public string OrderNumber;
    public string OrderTime;
    public string OrderWay;
    public string OrderTotal;
    public string OrderPay;
    public string OrderState;
    public string CustomerName;
    public string CustomerPhone;
    public string CustomerAddress;
    public Sprite MinImage;
    public string BigImage;

    /// <summary>
    /// Finds the child controls once. OrderImage doubles as the "already found" flag, so it is
    /// looked up last and only becomes non-null after the other lookups have succeeded.
    /// </summary>
    public void GetUIControls()
    {
        if (OrderImage == null)
        {
            
            OrderNumberText = transform.FindChild("OrderNumber").GetComponent<Text>();
            OrderTimeText = transform.FindChild("Information/TimeText").GetComponent<Text>();
            OrderWayText = transform.FindChild("Information/WayText").GetComponent<Text>();
            OrderTotalText = transform.FindChild("Information/TotalText").GetComponent<Text>();
            OrderPayText = transform.FindChild("Information/PayText").GetComponent<Text>();
            OrderStateText = transform.FindChild("Information/StateText").GetComponent<Text>();
            CustomerNameText = transform.FindChild("Information/CustomerNameText").GetComponent<Text>();
            CustomerPhoneText = transform.FindChild("Information/CustomerPhoneText").GetComponent<Text>();
            CustomerAddressText = transform.FindChild("Information/CustomerAddressText").GetComponent<Text>();
            OrderImage = transform.FindChild("OrderImage").GetComponent<Image>();
        }
    }


    public void SetOrderInformation(string _orderNumber, string _orderTime, string _orderWay, string _orderTotal, string _orderPay, string _orderState, string _customerName, string _customerPhone, string _customerAddress, Sprite _image,string _bigImage)
    {
        GetUIControls();

        OrderNumber = _orderNumber;
        OrderTime = _orderTime;
        // Only "0" means logistics; any other value, including empty, is shown as "picked up".
        OrderWay = _orderWay=="0"?"logistics":"picked up";
        OrderTotal = _orderTotal;
        OrderPay = _orderPay;
        OrderState = _orderState;
        CustomerName = _customerName;
        CustomerPhone = _customerPhone;
        CustomerAddress = _customerAddress;
        MinImage = _image;
        BigImage = _bigImage;

        OrderImage.sprite = _image;
        OrderNumberText.text = OrderNumber ;
        OrderTimeText.text = "Time：" + OrderTime;
        OrderWayText.text = "Delivery method：" + OrderWay;
        OrderTotalText.text = "Total：" + OrderTotal;
        OrderPayText.text = "Actual payment：" + OrderPay;
        // The raw code is stored in OrderState and only translated for display, so the admin view
        // can translate it again.
        OrderStateText.text = "State：" + ConversionState(_orderState);
        CustomerNameText.text = "Name：" + CustomerName ;
        CustomerPhoneText.text = "Tel：" + CustomerPhone;
        CustomerAddressText.text = "Address：" + CustomerAddress;
        // The delete button is shown only for states "0" (in confirmation), "1" (unpaid) and "7"
        // (completed), and hidden for all others.
        if (_orderState == "0" || _orderState == "1" || _orderState == "7")
        {
            transform.FindChild("Edit/DeleteBtn").gameObject.SetActive(true);
        }
        else
        {
            transform.FindChild("Edit/DeleteBtn").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Same code table as ManageOrderAdmin's except for "all"; an unknown code gives an empty
    /// label.
    /// </summary>
    private string ConversionState(string _orderState) {
        string tmpState = string.Empty;
        switch (_orderState)
        {
            case "0":
                tmpState = "In confirmation";
                break;
            case "1":
                tmpState = "Unpaid";
                break;
            case "2":
                tmpState ="Paid";
                break;
            case "3":
                tmpState = "In treatment";
                break;
            case "4":
                tmpState = "Delivered";
                break;
            case "5":
                tmpState ="Received";
                break;
            case "6":
                tmpState ="Refund";
                break;
            case "7":
                tmpState = "Completed";
                break;
            case "8":
                tmpState ="Abnormal order";
                break;
        }
        return tmpState;
    }

	/// <summary>
	/// Resets the item for reuse by wiping both the labels and the stored values, so a later detail
	/// open on this item would show blank fields.
	/// </summary>
	public void Clear() 
	{
        GetUIControls();

        OrderImage.sprite = null;
        OrderNumberText.text = string.Empty;
        OrderTimeText.text = string.Empty;
        OrderWayText.text = string.Empty;
        OrderTotalText.text = string.Empty;
        OrderPayText.text = string.Empty;
        CustomerNameText.text = string.Empty;
        CustomerPhoneText.text = string.Empty;
        CustomerAddressText.text = string.Empty;

        OrderNumber = string.Empty;
        OrderTime = string.Empty;
        OrderWay = string.Empty;
        OrderTotal = string.Empty;
        OrderPay = string.Empty;
        OrderState = string.Empty;
        CustomerName = string.Empty;
        CustomerPhone = string.Empty;
        CustomerAddress = string.Empty;
        MinImage = null;
        BigImage = string.Empty;
	}
}
