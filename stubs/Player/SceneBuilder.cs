// Stands in for Unity's scene assets: builds the Login and PeiZhuan scenes (one root per script) with the references
// and event bindings between their scripts that the code shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Scenes
    {
        static readonly Dictionary<string, string[]> Scripts = new Dictionary<string, string[]>
        {
            ["Login"] = new[] { "LoginController", "FileDownloaded", "AppUpdate", "HeartBeatController" },
            // LoadProduct before Product: its Start loads the catalogue (GlobalClass.SetProductMenuAndContent) that Product's Start reads.
            ["PeiZhuan"] = new[] { "MenuController", "LoadProduct", "Product", "UIController", "TextureController",
                "CombinationClass", "DIYProcess", "PeiZhuanController", "PSBLoadProduct", "ManagePaving",
                "ManageOrderController", "OrderController", "ManageOrderAdmin", "UserInformationController", "HXShare",
                "DownSceneController", "FloatingController" },
        };

        /// <summary>What the scripts find in their windows by path, as the scene holds it: "Script.Field: path=Component ...".</summary>
        static readonly string[] Content =
        {
            "LoginController.LoginWindows: UserNameInputField=InputField PassWordInputField=InputField RememberPwd=Toggle",
            "LoginController.RegistWindows: Title=Text UserNameInputField=InputField PeopleNameInputField=InputField Sex/Man=Toggle "
                + "Sex/Woman=Toggle PassWordInputField=InputField SecondPassWordInputField=InputField CoutryCode/Text=Text "
                + "PhoneNumInputField=InputField VerificationCodeInputField=InputField InviteCodeInputField=InputField "
                + "VerificationCodeInputField/GetCode=Button SumbitBtn=Button CanelBtn=Button",
            "LoginController.SelectRoleWindows: 1=Button 4=Button Back=Button RegistHelp=Button",
            "LoginController.ChangePasswordWindows: Type/ByPassWord=Toggle Type/ByPhone=Toggle Content/ByPassWord/UserName=InputField "
                + "Content/ByPassWord/OldPassWord=InputField Content/ByPassWord/NewPassWord=InputField Content/ByPassWord/SNewPassWord=InputField "
                + "Content/ByPhone/UserName=InputField Content/ByPhone/VerificationCodeInputField=InputField "
                + "Content/ByPhone/NewPassWord=InputField Content/ByPhone/SNewPassWord=InputField Content/ByPhone/VerificationCodeInputField/GetCode=Button",
            "LoginController.UserAgreementWindows: Panel/Content/Viewport/Text=Text",
            "UserInformationController.InformationObject: ModifyInformation/PeopleName/InputField=InputField ModifyInformation/Sex/1=Toggle "
                + "ModifyInformation/Sex/0=Toggle ModifyPhoneNumber/CoutryCode/Button/Text=Text ModifyPhoneNumber/PhoneNumber/InputField=InputField "
                + "ModifyPhoneNumber/Verification/InputField=InputField ModifyPhoneNumber/Verification/GetCode=Button ModifyPhoneNumber/Verification/GetCode/Text=Text",
        };

        /// <summary>Makes SceneManager.LoadScene build the scenes here and registers the device stand-ins.</summary>
        public static void Install()
        {
            StandIn.SceneBuilder = Build;
            StandIn.PrefabBuilder = Prefabs.Build;
            Plugins.Devices.DeviceStandIns.Register();
            OrderContent.Install();
        }

        /// <summary>Builds a scene as Unity loads one: every object and reference first, then Awake (on activation).</summary>
        public static void Build(string sceneName)
        {
            if (!Scripts.TryGetValue(sceneName, out var names)) return;
            var scripts = new Dictionary<string, Component>();
            foreach (var name in names)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                StandIn.MarkPlaceholder(go);
                scripts[name] = go.AddComponent(typeof(LoginController).Assembly.GetType(name, true));
            }
            foreach (var line in Content)
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var field = parts[0].TrimEnd(':').Split('.');
                if (!scripts.TryGetValue(field[0], out var script)) continue;
                var window = (GameObject)script.GetType().GetField(field[1]).GetValue(script);
                foreach (var item in parts.Skip(1))
                {
                    var pathAndType = item.Split('=');
                    window.transform.Find(pathAndType[0]).GetComponent(typeof(Text).Assembly.GetType("UnityEngine.UI." + pathAndType[1], true));
                }
            }
            if (sceneName == "Login") WireLogin((LoginController)scripts["LoginController"], (FileDownloaded)scripts["FileDownloaded"]);
            else WirePeiZhuan(scripts);
            foreach (var script in scripts.Values) script.gameObject.SetActive(true);
        }

        static void WireLogin(LoginController login, FileDownloaded files)
        {
            Wire(files, "LoginWindow", login.LoginWindows);
            Wire(files, "DownLoadWindow", login.DownLoadWindows);
            Wire(files, "DownLoadProgress", login.DownLoadProgress);
            // The help button of the role choice opens the help theme named after it.
            var help = login.SelectRoleWindows.transform.Find("RegistHelp").GetComponent<Button>();
            help.onClick.AddListener(() => login.Help_Click(help));
            // The role buttons and the two get-code buttons pass themselves to their handlers.
            foreach (var role in new[] { "1", "4" })
            {
                var button = login.SelectRoleWindows.transform.Find(role).GetComponent<Button>();
                button.onClick.AddListener(() => login.SelectRole_Click(button));
            }
            foreach (var window in new[] { login.RegistWindows, login.ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject })
            {
                var button = window.transform.Find("VerificationCodeInputField/GetCode").GetComponent<Button>();
                button.onClick.AddListener(() => login.GetVerificationCode_Click(button));
                button.transform.Find("Text").GetComponent<Text>().text = "Get\nverification\ncode";
            }
            // No country picked yet: the label's code after '+' is empty (GetVerificationCode_Click asks for one).
            login.RegistWindows.transform.Find("CoutryCode/Text").GetComponent<Text>().text = "Country code +";
            // The change-password type toggles: one group, each calls ChangeType with itself.
            var type = login.ChangePasswordWindows.transform.Find("Type");
            var group = type.gameObject.AddComponent<ToggleGroup>();
            foreach (var name in new[] { "ByPassWord", "ByPhone" })
            {
                var toggle = type.Find(name).GetComponent<Toggle>();
                toggle.group = group;
                toggle.onValueChanged.AddListener(on => login.ChangeType(toggle));
            }
        }

        static void WirePeiZhuan(Dictionary<string, Component> scripts)
        {
            var product = (Product)scripts["Product"];
            var loadProduct = (LoadProduct)scripts["LoadProduct"];
            var paving = (ManagePaving)scripts["ManagePaving"];
            var orders = (ManageOrderAdmin)scripts["ManageOrderAdmin"];
            // The menu switches between the product page and the tile-design page (where LoadProduct lists the tiles).
            Wire(scripts["MenuController"], "ProductWindow", product.gameObject);
            Wire(scripts["MenuController"], "PeiZhuanWindow", loadProduct.gameObject);
            // The plan window is the plan list (PlanPanel, which GetLocalPlan finds by path) with its empty text; the paving lists
            // sit in the package window, hidden until a plan's pavings are opened.
            Wire(paving, "PlanWindows", paving.transform.Find("PlanPanel").gameObject);
            paving.NullText.transform.SetParent(paving.PlanWindows.transform, false);
            paving.NullText.GetComponent<Text>().text = "There is no plan";
            paving.NullText.SetActive(false);
            paving.PavingList.SetParent(paving.PackageWindows.transform, false);
            paving.PackageWindows.SetActive(false);
            // Closing the order form of a plan returns to the plan list it came from.
            Wire(scripts["ManageOrderController"], "PlanWindows", paving.PlanWindows.transform);
            // The product lists sit in scroll views: the code reaches the ScrollRect and ScrollViewGrid as list.parent.parent.
            InScrollView(loadProduct.ProductList, loadProduct.Product);
            InScrollView(loadProduct.NFaceList, loadProduct.NFace.transform);
            loadProduct.transform.Find("SelectInputField").GetComponent<InputField>();   // its search and voice buttons pass it
            // CancelSelect turns the picked item off: the lists' groups allow no item on.
            loadProduct.ProductList.GetComponent<ToggleGroup>().allowSwitchOff = loadProduct.NFaceList.GetComponent<ToggleGroup>().allowSwitchOff = true;
            var psb = (PSBLoadProduct)scripts["PSBLoadProduct"];
            InScrollView(psb.ProductList, psb.transform);
            // The parent brand whose PSB products are listed, set by the caller that is not in the repository: the user's brand.
            PSBLoadProduct.ParentName ??= UserDataHelper.Brand;
            // The role-dependent buttons of the product screen (Product.Start shows or hides them).
            foreach (var button in new[] { product.QRButton, product.FavoritesBtn, product.PrintListBtn, product.EditProductBtn }) button.GetComponent<Button>();
            product.TreeViewMenu.OnStart.AddListener(product.MenuStart);
            product.TreeViewMenu.OnClick.AddListener(product.MenuClick);
            // Initialize selects (and disables) the first leaf: its start event opens that leaf's list as a click would.
            loadProduct.TreeViewMenu.OnStart.AddListener(loadProduct.TreeViewItem_Click);
            loadProduct.TreeViewMenu.OnClick.AddListener(loadProduct.TreeViewItem_Click);
            // The scene download spinner (shown while DownSceneController.IsStartDown).
            scripts["DownSceneController"].transform.Find("DownLoadState").GetComponent<DownLoadState>();
            // The 3D room (the designer's, not in the repository): surfaces to pave, localScale = width x height in metres.
            var room = new GameObject("Room");
            foreach (var (name, w, h) in new[] { ("Floor", 4f, 3f), ("Wall", 3f, 2.7f) })
            {
                var surface = new GameObject(name).AddComponent<MeshRenderer>().transform;
                surface.SetParent(room.transform, false);
                surface.localScale = new Vector3(w, h, 1);
            }
            orders.OPage.OnItemClick.AddListener(orders.ShowInformation);
            OnItem(product.PPage, "", product.PPage, "ItemClick");
            OnItem(product.PPage, "Collection", product.PPage, "Collection_Click");
            var plans = paving.transform.Find("PlanPanel/Mask").GetComponent<PlanPage>();
            OnItem(plans, "Delete", plans, "Delete_Click");
            OnItem(plans, "Restore", plans, "RestorePlan");
            OnItem(plans, "ProductList", plans, "ShowProductList");
            OnItem(plans, "ProductShare", plans, "SharePlanImage");
            OnItem(plans, "Sumbit", paving, "ShowCreatOrderByPlan");
            WireUserViews(scripts);
            OrderContent.Wire(orders);
        }

        /// <summary>The user's information, the floor-plan share panel and the menu's UI canvas with its camera.</summary>
        static void WireUserViews(Dictionary<string, Component> scripts)
        {
            var info = ((UserInformationController)scripts["UserInformationController"]).InformationObject.transform;
            info.Find("ModifyInformation").gameObject.SetActive(false);
            info.Find("ModifyPhoneNumber").gameObject.SetActive(false);
            var sex = info.Find("ModifyInformation/Sex").gameObject.AddComponent<ToggleGroup>();
            foreach (var name in new[] { "1", "0" }) info.Find("ModifyInformation/Sex/" + name).GetComponent<Toggle>().group = sex;
            // No country picked yet: the label's code after '+' is empty.
            info.Find("ModifyPhoneNumber/CoutryCode/Button/Text").GetComponent<Text>().text = "Country code +";
            info.Find("ModifyPhoneNumber/Verification/GetCode/Text").GetComponent<Text>().text = "Get verification code";
            var user = (UserInformationController)scripts["UserInformationController"];
            var code = info.Find("ModifyPhoneNumber/CoutryCode/Button");
            code.GetComponent<Button>().onClick.AddListener(() => user.SelectCoutryCode(code.Find("Text").GetComponent<Text>()));
            var getCode = info.Find("ModifyPhoneNumber/Verification/GetCode").GetComponent<Button>();
            getCode.onClick.AddListener(() => user.GetVerificationCode_Click(getCode));
            // The share panel waits off screen (x 415, where HidePanel slides it) with its list inside.
            var share = (HXShare)scripts["HXShare"];
            share.List.SetParent(share.Panel, false);
            share.Panel.anchoredPosition = new Vector2(415, 0);
            share.Panel.gameObject.SetActive(false);
            // The floor plan open in the designer (not in the repository), once logged in: the brand's first layout, its picture
            // and one labelled point per scene.
            if (UserDataHelper.Brand != "")
            {
                GlobalClass.GetHXLayout();
                if (GlobalClass.HXLayout.Values.OfType<System.Xml.XmlNode>().FirstOrDefault() is System.Xml.XmlNode plan)
                {
                    share.HXId = share.HXNumber = plan.Attributes["id"].Value;
                    share.HXImagePath = GlobalClass.GetScene_Path() + "/" + plan.Attributes["src"].Value;
                    share.HXPoints = plan.ChildNodes.Cast<System.Xml.XmlNode>().Select((n, i) => new HXFPointInformation { Text = n.Attributes["title"].Value, Position = new Vector2(200 * i, 0) }).ToList();
                    share.ImageSize = "1024*768";
                }
            }
            var menu = (MenuController)scripts["MenuController"];
            var camera = new GameObject("UICamera").AddComponent<Camera>();
            camera.transform.SetParent(menu.transform, false);
            menu.UICanvas.worldCamera = camera;
        }

        static void InScrollView(RectTransform list, Transform under)
        {
            var view = under.Find("ScrollView");
            list.SetParent(view.Find("Viewport"), false);
            var scroll = view.GetComponent<ScrollRect>();
            Wire(scroll, "content", list);
            scroll.viewport = (RectTransform)list.parent;
            view.GetComponent<ScrollViewGrid>();
        }

        /// <summary>Sets a serialized field to the scene's object, dropping the blank child the placeholder made for it.</summary>
        static void Wire(Component script, string field, UnityEngine.Object value)
        {
            var f = script.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            f.SetValue(script, Replace((UnityEngine.Object)f.GetValue(script), value));
        }

        /// <summary>value, after destroying the blank object a placeholder made as filler (unless it is value's own object).</summary>
        internal static T Replace<T>(T filler, T value) where T : UnityEngine.Object
        {
            var go = filler as GameObject ?? (filler as Component)?.gameObject;
            if (go != null && go != (value as GameObject ?? (value as Component)?.gameObject)) UnityEngine.Object.DestroyImmediate(go);
            return value;
        }

        /// <summary>The item template a page list instantiates for each item.</summary>
        internal static GameObject ItemTemplate(PageListBase page) =>
            (GameObject)typeof(PageListBase).GetField("ItemBase", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);

        /// <summary>On each item of the page, a click on the Button at buttonPath ("" = the item) calls target.method.</summary>
        static void OnItem(PageListBase page, string buttonPath, Component target, string method)
        {
            var template = ItemTemplate(page);
            (buttonPath == "" ? template.transform : template.transform.Find(buttonPath)).GetComponent<Button>();
            var binding = template.AddComponent<ItemBinding>();
            binding.ButtonPath = buttonPath;
            binding.Target = target;
            binding.Method = method;
        }
    }

    /// <summary>A button binding in an item template, as Unity keeps one in a prefab: target, method and argument (the item, or
    /// the Button for a Button parameter). Instantiate copies it with the item, and each copy binds its own button.</summary>
    public class ItemBinding : MonoBehaviour
    {
        public string ButtonPath;
        public UnityEngine.Object Target;   // not a Component field, so the placeholder leaves it unfilled
        public string Method;

        void Awake()
        {
            var button = (ButtonPath == "" ? transform : transform.Find(ButtonPath)).GetComponent<Button>();
            var method = Target.GetType().GetMethod(Method);
            var arg = method.GetParameters()[0].ParameterType == typeof(Button) ? (object)button : gameObject;
            button.onClick.AddListener(() => method.Invoke(Target, new[] { arg }));
        }
    }
}
