// Stands in for the vendor's back end: the records it keeps (users, customers, favourites, orders, shares, SMS codes).
using System;

namespace Server
{
    public class User
    {
        public string Name, Password /* MD5, lower hex */, Role, Brand, Nickname, CountryCode, Tel, Sex, Expiry, Permissions;
        /// <summary>The advid of the last online login; heartbeat answers -1 to any other device.</summary>
        public string LoginDevice = "";
    }

    public class Customer { public string User, Name, Tel, Address; }

    public class Favorite { public string Id, User, Brand, ProId; }

    public class Order
    {
        public string Id, User, OrderId, Time, Pro, Other, Total, Paid, State, Shipping, Remaks, SName, STel, SAddress;
        /// <summary>Uploaded scene/product picture and paving file, "" when none.</summary>
        public string PostFile = "", PavingFile = "";
    }

    public class Share { public string Id, User, SceneId, Content, Address, Size, Url; }

    public class SmsRecord
    {
        public string Id, Name /* user-name variant */, CountryCode, Tel, Code;
        public DateTime Sent;
        public bool Used;
    }

    /// <summary>An address a customer types on a phone, behind the URL that ordergetcode returns.</summary>
    public class AddressRequest
    {
        public string Code, User, Uuid, Url, Name = "", Tel = "", Address = "", Rem = "";
        public bool Filled;
    }
}
