// Stands in for the prefab assets and scene content of the order screens: the panels hidden at first, default texts and the
// event bindings (button clicks, input edits, toggles) that Unity keeps in the assets.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class OrderContent
    {
        /// <summary>Fills the prefab assets now and again after each StandIn.Reset (which empties Resources' cache).</summary>
        public static void Install()
        {
            StandIn.OnReset -= Prefabs;
            StandIn.OnReset += Prefabs;
            Prefabs();
        }

        static void Prefabs()
        {
            var row = Prefab("Order/OrderProductBase");
            if (row.GetComponents<OrderProduct>().Length > 0) return;   // filled already since the last Reset
            var product = row.GetComponent<OrderProduct>();
            Bind<InputField>(row.transform, "PriceInputField", product, "PriceEdit", "PriceEndEdit");
            Bind<InputField>(row.transform, "SumInputField", product, "SumEdit", "SumEndEdit").text = "1";
            Bind<InputField>(row.transform, "NoteInputField", product, null, "NoteEndEdit");
            Bind<Button>(row.transform, "Add", product, "ChangeSum");
            Bind<Button>(row.transform, "Minus", product, "ChangeSum");
            Clicks(row, "ProductImage", "DeletePanel/DeleteBtn");
            row.transform.Find("DeletePanel").gameObject.SetActive(false);
            var item = Prefab("ItemOrderCanvas").GetComponent<ItemOrderController>();
            Form(item.OrderWindows, item);
            Clicks(Prefab("Manage/OrderProductBase"), "ProductImage");
            Clicks(Prefab("Order/PackageBase"), "ProductImage");
            Prefab("Order/PavingBase").transform.Find("Message").gameObject.SetActive(false);
        }

        /// <summary>The order screens of the PeiZhuan scene (built, not yet awake).</summary>
        public static void Wire(ManageOrderAdmin admin)
        {
            var plan = Script<ManageOrderController>();
            Form(plan.OrderWindows, plan);
            plan.OrderWindows.gameObject.SetActive(false);
            var order = Script<OrderController>();
            Form(order.OrderWindows, order);
            order.OrderWindows.gameObject.SetActive(false);
            order.OrderUI.gameObject.SetActive(false);
            PavingWindows(order.PavingInit, order.OrderWindows.gameObject);
            // The detail's product list and each paving list sit inside the window that shows them.
            admin.ProductList.SetParent(admin.OrderInformation.transform.Find("OrderPanel/Product"), false);
            admin.OrderInformation.SetActive(false);
            admin.NullText.GetComponent<Text>().text = "There is no order";
            admin.NullText.SetActive(false);
            PavingWindows(admin.PavingInit, admin.OrderInformation);
            // Ending an edit of the search field searches; the rows' delete button and the detail's paving button are Buttons.
            Bind<InputField>(admin.transform, admin.SelectInput.name, admin, null, "Select");
            Scenes.ItemTemplate(admin.OPage).transform.Find("Edit/DeleteBtn").GetComponent<Button>();
            admin.OrderInformation.transform.Find("OrderPanel/Product/PavingBtn").GetComponent<Button>();
        }

        /// <summary>The order form that ItemOrderController, ManageOrderController and OrderController share.</summary>
        static void Form(RectTransform form, Component controller)
        {
            Bind<InputField>(form, "Other/Expenses/ExpensesInputField", controller, "OtherExpensesEdit", "OtherExpensesEndEdit").text = "0";
            Bind<Toggle>(form, "Product/ProductEditor/DeleteProductBtn", controller, "SwitchDeleteProduct");
            // The delivery methods, named as the shipping value they send: one group, "0" on at first; each calls ChangeWay with itself.
            var ways = form.Find("Other/Way").gameObject.AddComponent<ToggleGroup>();
            foreach (var way in new[] { "0", "1" }) Bind<Toggle>(form, "Other/Way/" + way, controller, "ChangeWay").group = ways;
            form.Find("Other/Way/0").GetComponent<Toggle>().isOn = true;
            form.Find("Other/Address/AddressInformation").gameObject.SetActive(false);
        }

        /// <summary>An OrderPaving's package window replaces the given window while it shows.</summary>
        static void PavingWindows(OrderPaving paving, GameObject orderWindow)
        {
            paving.OrderWindows = Scenes.Replace(paving.OrderWindows, orderWindow);
            paving.PavingList.SetParent(paving.PackageWindows.transform, false);
            paving.PackageWindows.SetActive(false);
        }

        static GameObject Prefab(string path) => (GameObject)Resources.Load(path);

        static T Script<T>() where T : Component => StandIn.Roots.First(r => r != null && r.name == typeof(T).Name).GetComponent<T>();

        /// <summary>The buttons at these paths call their ButtonClick.Button_Click with themselves.</summary>
        internal static void Clicks(GameObject prefab, params string[] paths)
        {
            foreach (var path in paths) Bind<Button>(prefab.transform, path, prefab.transform.Find(path).GetComponent<ButtonClick>(), "Button_Click");
        }

        /// <summary>The T (Button, Toggle or InputField) at path calls target.method (an InputField's end-edit calls endEdit).</summary>
        internal static T Bind<T>(Transform root, string path, Object target, string method, string endEdit = null) where T : Selectable
        {
            var source = root.Find(path).GetComponent<T>();
            var binding = source.gameObject.AddComponent<EventBinding>();
            binding.Target = target;
            binding.Method = method;
            binding.EndEdit = endEdit;
            return source;
        }
    }

    /// <summary>An event binding kept in a prefab or scene, as Unity keeps a persistent call: this object's InputField (its
    /// value change calls Method, its end-edit EndEdit), else its Toggle (value change) or Button (click) calls Target.Method,
    /// passing this object's component of the method's parameter type when it takes one. Instantiate copies it with the object.</summary>
    public class EventBinding : MonoBehaviour
    {
        public Object Target;   // not a Component field, so the placeholder leaves it unfilled
        public string Method;
        public string EndEdit;

        void Awake()
        {
            var input = GetComponents<InputField>().FirstOrDefault();
            var toggle = GetComponents<Toggle>().FirstOrDefault();
            if (input != null)
            {
                if (Method != null) input.onValueChanged.AddListener(s => Fire(Method));
                if (EndEdit != null) input.onEndEdit.AddListener(s => Fire(EndEdit));
            }
            else if (toggle != null) toggle.onValueChanged.AddListener(on => Fire(Method));
            else GetComponent<Button>().onClick.AddListener(() => Fire(Method));
        }

        void Fire(string name)
        {
            var method = Target.GetType().GetMethod(name);
            var parameters = method.GetParameters();
            method.Invoke(Target, parameters.Length == 0 ? null : new object[] { GetComponent(parameters[0].ParameterType) });
        }
    }
}
