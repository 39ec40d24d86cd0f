// Stands in for the vendor's back end: the actions selected by field "a" of the POST to /front/?m=interface.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Server
{
    public partial class BackEnd
    {
        /// <summary>The answer of one action: text (plain or XML) or the captcha's PNG bytes.</summary>
        object Action(string a, Form f)
        {
            switch (a)
            {
                case "version_ncheck": return VersionCheck();
                case "nlogin": return Login(f);
                case "sceneuse": return Xml(SceneUses.Select(s => Node("xml", ("id", s.Key), ("usenum", s.Value.ToString()))));
                case "rlistxml2": return FindUser(f["username"]) is User ru ? BuildManifest(ru) : "<note/>";
                case "xieyi": return File.ReadAllText(DataPath("agreement.txt")).TrimEnd();
                case "verify": return Verify(f);
                case "sendsms": return SendSms(f);
                case "m_reg": return Register(f);
                case "modify": return f.Has("oldpassword") || f.Has("newpassword") ? ChangePassword(f) : EditProfile(f);
                case "modifypassword": return ResetPassword(f);
                case "modifytel": return ChangePhone(f);
                case "layoutShare": return LayoutShare(f);
                case "PubSeaImg":
                    return FindUser(f["username"]) is User su ? SearchByPicture(su, f.Files.TryGetValue("file", out var pic) ? pic : null) : "-1*Unknown user";
                case "delproduct": return DeleteProduct(f);
                case "Get_Userfavorite":
                    return Xml(Favorites.Where(x => x.User == f["username"] && x.Brand == f["brandid"]).Select(x => Node("xml", ("id", x.Id), ("proid", x.ProId))));
                case "Add_Userfavorite": return AddFavorite(f);
                case "ordergetcode": return OrderGetCode(f);
                case "addcustomer": return AddCustomer(f);
                case "customerlist":
                    return Xml(Customers.Where(c => c.User == f["username"]).Select(c => Node("xml", ("name", c.Name), ("tel", c.Tel), ("address", c.Address))));
                case "orderadd": return OrderAdd(f);
                case "orderlist": return OrderList(f);
                case "orderinfo": return OrderInfo(f["id"]);
                case "heartbeat":
                    var hu = FindUser(f["username"]);
                    if (hu == null) return "-1*Unknown user";
                    return hu.LoginDevice == f["advid"] ? "1" : "-1*Your account has logged in on another device";
                case "productuse":
                    if (f["id"] == "") return "-1*No product";
                    ProductUses[f["id"]] = ProductUses.GetValueOrDefault(f["id"]) + 1;
                    return "1";
                default: return "-1*Unknown action";
            }
        }

        string VersionCheck()
        {
            var x = Node("xml", ("version", ServerVersion), ("link", UpdateLink), ("content", UpdateNotes));
            if (ForceUpdate != null) x.SetAttributeValue("force", ForceUpdate);
            return Xml(new[] { x });
        }

        string Login(Form f)
        {
            var u = FindUser(f["name"]);
            if (u == null || u.Password != f["password"].ToLowerInvariant()) return "-1*Wrong user name or password";
            if (DateTime.TryParse(u.Expiry, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exp) && DateTime.Now.Date >= exp.Date)
                return "-1*This account has expired, please contact the administrator";
            u.LoginDevice = f["advid"];
            string brandName = Brands.TryGetValue(u.Brand, out var b) ? b.Name : u.Brand;
            return string.Join("*", "1", u.Brand, u.Nickname, u.Tel, u.Sex, brandName, u.Expiry, u.Permissions, u.Role,
                LoginVersion(u), u.LoginDevice, DownloadSize(u));
        }

        object Verify(Form f)
        {
            string key;
            if (f.Has("name"))
            {
                var u = FindUser(f["name"]);
                if (u == null) return "-1*The user name does not exist";
                key = "name:" + u.Name;
            }
            else key = "tel:" + f["coutrycode"] + "-" + f["tel"];
            string digits = rnd.Next(10000).ToString("0000");
            Captchas[key] = digits;
            return Captcha.Draw(digits, rnd);
        }

        string SendSms(Form f)
        {
            var u = f.Has("name") ? FindUser(f["name"]) : null;
            string key = f.Has("name") ? "name:" + (u?.Name ?? f["name"].ToLowerInvariant()) : "tel:" + f["coutrycode"] + "-" + f["tel"];
            bool ok = Captchas.TryGetValue(key, out var digits) && digits == f["verify"].Trim();
            Captchas.Remove(key);
            if (!ok) return "-1*The graphic code is wrong";
            if (f.Has("name") && u == null) return "-1*The user name does not exist";
            var r = new SmsRecord
            {
                Id = RandomHex(8), Name = u?.Name ?? "", CountryCode = u?.CountryCode ?? f["coutrycode"], Tel = u?.Tel ?? f["tel"],
                Code = rnd.Next(1000000).ToString("000000"), Sent = DateTime.Now,
            };
            if (r.Tel == "" || !r.Tel.All(char.IsDigit)) return "-1*Please enter a valid phone number";
            Sms.Add(r);
            SentSms[r.Tel] = r.Code;
            Console.WriteLine($"[sms] to +{r.CountryCode} {r.Tel}: your code is {r.Code} (VerificationId {r.Id})");
            return "1*" + r.Id;
        }

        /// <summary>The unused SMS record of that id whose code was typed, sent in the last 10 minutes and matching the check.</summary>
        SmsRecord CheckSms(Form f, Func<SmsRecord, bool> matches)
        {
            var r = Sms.FirstOrDefault(s => s.Id == f["VerificationId"]);
            if (r == null || r.Used || r.Code != f["VerificationCode"].Trim() || DateTime.Now - r.Sent > TimeSpan.FromMinutes(10) || !matches(r)) return null;
            return r;
        }

        string Register(Form f)
        {
            string name = f["name"].Trim().ToLowerInvariant(), role = f["type"];
            var sms = CheckSms(f, s => s.Name == "" && s.Tel == f["tel"] && s.CountryCode == f["coutrycode"]);
            if (sms == null) return "-1*The SMS verification code is wrong or has expired";
            if (name == "" || name.Contains('*') || name.Contains('/')) return "-1*Please enter a valid user name";
            if (Users.ContainsKey(name)) return "-1*The user name already exists";
            if (f["password"] == "") return "-1*Please input a password";
            if (role != "1" && role != "4" && role != "5") return "-1*Please select a role";
            string brand = Brands.Keys.First();
            if (role == "4")
            {
                brand = Brands.FirstOrDefault(b => b.Value.Invite == f["InviteCode"].Trim()).Key;
                if (brand == null) return "-1*The invite code is invalid";
            }
            sms.Used = true;
            Users[name] = new User
            {
                Name = name, Password = Md5(f["password"]), Role = role, Brand = brand, Nickname = f["nickname"], CountryCode = f["coutrycode"],
                Tel = f["tel"], Sex = f["xingbie"], Expiry = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Permissions = role == "4" ? "010005" : "000003",
            };
            return "1*Registration successful";
        }

        string ChangePassword(Form f)
        {
            var u = FindUser(f["name"]);
            if (u == null || u.Password != Md5(f["oldpassword"])) return "-1*The old password is incorrect";
            if (f["newpassword"] == "") return "-1*Please input a new password";
            u.Password = Md5(f["newpassword"]);
            return "1*Password changed";
        }

        string EditProfile(Form f)
        {
            var u = FindUser(f["name"]);
            if (u == null) return "-1*Unknown user";
            if (f.Has("nickname")) u.Nickname = f["nickname"];
            u.Sex = f["xingbie"];
            return "1";
        }

        string ResetPassword(Form f)
        {
            var u = FindUser(f["name"]);
            if (u == null) return "-1*The user name does not exist";
            var sms = CheckSms(f, s => s.Name == u.Name);
            if (sms == null) return "-1*The SMS verification code is wrong or has expired";
            if (f["newpassword"] == "") return "-1*Please input a new password";
            sms.Used = true;
            u.Password = Md5(f["newpassword"]);
            return "1*Password reset";
        }

        string ChangePhone(Form f)
        {
            var u = FindUser(f["name"]);
            if (u == null) return "-1*Unknown user";
            var sms = CheckSms(f, s => s.Name == "" && s.Tel == f["tel"] && s.CountryCode == f["coutrycode"]);
            if (sms == null) return "-1*The SMS verification code is wrong or has expired";
            sms.Used = true;
            u.Tel = f["tel"];
            u.CountryCode = f["coutrycode"];
            return "1*Phone number changed";
        }

        string LayoutShare(Form f)
        {
            var u = FindUser(f["username"]);
            if (u == null) return "-1*Unknown user";
            if (f["scene_id"] == "" || f["content"] == "") return "-1*Nothing to share";
            var s = new Share { Id = (Shares.Count + 1).ToString(), User = u.Name, SceneId = f["scene_id"], Content = f["content"], Address = f["address"], Size = f["size"] };
            s.Url = VendorUrl + "/share/hx/" + s.Id;
            Shares.Add(s);
            return "1*" + s.Url;
        }

        string DeleteProduct(Form f)
        {
            var u = FindUser(f["name"]);
            if (u == null) return "-1*Unknown user";
            string path = UserContentPath(u.Name);
            var doc = File.Exists(path) ? XElement.Load(path) : new XElement("note");
            var node = doc.Elements().FirstOrDefault(e => (string)e.Attribute("cid") == f["id"]);
            if (node == null) return "-1*The product does not exist";
            node.Remove();
            foreach (var a in new[] { "src", "puthumb", "bigthumb" })
            {
                string file = (string)node.Attribute(a);
                if (!string.IsNullOrEmpty(file) && !doc.Elements().Any(e => e.Attributes().Any(x => x.Value == file)))
                    File.Delete(Path.Combine(Path.GetDirectoryName(path), file));
            }
            File.WriteAllText(path, doc.ToString());
            return "1*" + UserContentVersion(u.Name);
        }

        string AddFavorite(Form f)
        {
            if (FindUser(f["username"]) == null) return "-1*Unknown user";
            if (f["proid"] == "") return "-1*No product";
            if (Favorites.Any(x => x.User == f["username"] && x.Brand == f["brandid"] && x.ProId == f["proid"])) return "-1*Already in your favourites";
            Favorites.Add(new Favorite { Id = ((Favorites.Select(x => int.Parse(x.Id)).DefaultIfEmpty(0).Max()) + 1).ToString(), User = f["username"], Brand = f["brandid"], ProId = f["proid"] });
            return "1";
        }

        string OrderGetCode(Form f)
        {
            var u = FindUser(f["username"]);
            if (u == null) return "-1*Unknown user";
            var r = new AddressRequest { Code = RandomHex(4), User = u.Name, Uuid = f["uuid"] };
            r.Url = VendorUrl + "/front/?a=address&code=" + r.Code;
            AddressRequests.Add(r);
            Console.WriteLine($"[address] the customer's form: {Origin}/front/?a=address&code={r.Code}");
            return "1*" + r.Url;
        }

        string AddCustomer(Form f)
        {
            var u = FindUser(f["username"]);
            if (u == null) return "-1*Unknown user";
            if (f["customername"].Trim() == "") return "-1*Please enter the customer's name";
            var c = Customers.FirstOrDefault(x => x.User == u.Name && x.Name == f["customername"] && x.Tel == f["customerphone"]);
            if (c == null) Customers.Add(c = new Customer { User = u.Name, Name = f["customername"], Tel = f["customerphone"] });
            c.Address = f["customeraddress"];
            return "1";
        }

        string OrderAdd(Form f)
        {
            var u = FindUser(f["username"]);
            if (u == null) return "-1*Unknown user";
            if (f["pro"] == "") return "-1*There is no product in the order";
            if (f["sname"].Trim() == "" || f["stel"].Trim() == "") return "-1*Please add the consignee";
            int id = Orders.Select(o => int.Parse(o.Id)).DefaultIfEmpty(0).Max() + 1;
            var order = new Order
            {
                Id = id.ToString(), User = u.Name, OrderId = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "-" + id.ToString("0000"),
                Time = Now(), Pro = f["pro"], Other = f["other"], Total = f["total"], Paid = "0", State = "0", Shipping = f["shipping"],
                Remaks = f["remaks"], SName = f["sname"], STel = f["stel"], SAddress = f["saddress"],
            };
            string dir = DataPath("orders", order.Id);
            Directory.CreateDirectory(dir);
            if (f.Files.TryGetValue("post", out var post) && post.Length > 0) File.WriteAllBytes(order.PostFile = Path.Combine(dir, "post.jpg"), post);
            if (f.Files.TryGetValue("paving", out var paving) && paving.Length > 0) File.WriteAllBytes(order.PavingFile = Path.Combine(dir, "paving.xml"), paving);
            Orders.Add(order);
            return "1*" + order.OrderId;
        }

        string OrderList(Form f)
        {
            if (FindUser(f["username"]) == null) return "-1*Unknown user";
            string state = f["state"] == "" ? "all" : f["state"], text = f["select"].Trim();
            var rows = Orders.Where(o => o.User == f["username"] && (state == "all" || o.State == state)
                    && (text == "" || new[] { o.OrderId, o.SName, o.STel, o.SAddress, o.Remaks }.Any(v => v.Contains(text, StringComparison.OrdinalIgnoreCase))))
                .OrderByDescending(o => int.Parse(o.Id));
            return Xml(rows.Select(o =>
            {
                string pic = o.PostFile != "" ? VendorUrl + "/orders/" + o.Id + "/post.jpg" : "";
                return Node("xml", ("id", o.Id), ("orderid", o.OrderId), ("time", o.Time), ("total", o.Total), ("paid", o.Paid), ("state", o.State),
                    ("shipping", o.Shipping), ("remaks", o.Remaks), ("minthumb", pic), ("thumb", pic), ("username", o.SName), ("phone", o.STel), ("address", o.SAddress));
            }));
        }

        /// <summary>The product rows (cid*price*qty*note, joined by '$'; a note may itself hold '$') and the order's extras.</summary>
        string OrderInfo(string id)
        {
            var o = Orders.FirstOrDefault(x => x.Id == id);
            if (o == null) return "<note/>";
            var rows = new List<string[]>();
            foreach (var piece in o.Pro.Split('$'))
            {
                var parts = piece.Split('*');
                if (parts.Length >= 3 || rows.Count == 0) rows.Add(parts.Length >= 4 ? parts : parts.Concat(Enumerable.Repeat("", 4 - parts.Length)).ToArray());
                else rows[rows.Count - 1][3] += "$" + piece;
            }
            var items = rows.Select(r => Node("pro", ("proid", r[0]), ("price", r[1]), ("number", r[2]), ("remaks", string.Join("*", r.Skip(3)))))
                .Append(Node("xml", ("other", o.Other), ("paving", o.PavingFile != "" ? VendorUrl + "/orders/" + o.Id : ""), ("remaks", o.Remaks)));
            return Xml(items);
        }
    }
}
