/// <summary>
/// 订单数据 (one row of orderlist)
/// </summary>
public class OrderData
{
    /// <summary>
    /// OrderPage names each row object after this value.
    /// </summary>
    public string Id;
    public string OrderId;
    /// <summary>
    /// All values are kept as the strings given, with no parsing, so Total and Paid are not numbers
    /// here.
    /// </summary>
    public string Time;
    public string Total;
    public string Paid;
    public string State;
    public string Shipping;
    /// <summary>
    /// Small thumbnail URL. OrderPage downloads it for the row picture and skips the download when
    /// it is empty.
    /// </summary>
    public string MinThumb;
    /// <summary>
    /// Passed to ManageOrderBase as it is; OrderPage does not download it.
    /// </summary>
    public string Thumb;
    public string UserName;
    public string Phone;
    public string Address;

    public OrderData(string id, string orderid, string time, string total, string paid, string state, string shipping, string remaks, string minthumb, string thumb, string username, string phone, string address)
    {
        Id = id;
        OrderId = orderid;
        Time = time;
        Total = total;
        Paid = paid;
        State = state;
        Shipping = shipping;
        MinThumb = minthumb;
        Thumb = thumb;
        UserName = username;
        Phone = phone;
        Address = address;
    }
}
