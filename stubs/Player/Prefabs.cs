// Stands in for Unity's prefab assets under Resources: the script a prefab carries when no caller asks for it by
// GetComponent, and the nesting a script's code relies on.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Prefabs
    {
        public static void Build(string path, GameObject prefab)
        {
            PavingRows(path, prefab);
            switch (path)
            {
                // EditProduct.ShowEditProduct only instantiates and parents the panel: the prefab carries the script.
                // Its type dropdowns hold the three type captions that EditProduct.GetTextType gives.
                case "EditProduct":
                    var edit = prefab.AddComponent<EditProduct>();
                    foreach (var dropdown in new[] { edit.MenuTypeDropdown, edit.ProductType })
                        dropdown.options = new[] { "Default", "Background wall", "Waist line" }.Select(t => new Dropdown.OptionData(t)).ToList();
                    // The menu's type-management entry, on while the types show: MenuChangeValue tells it from the type rows by its name.
                    var types = OrderContent.Bind<Toggle>(edit.MenuToggleGroup.transform, "EditMenuToggle", edit, "MenuChangeValue");
                    types.group = edit.MenuToggleGroup;
                    types.isOn = true;
                    types.interactable = false;
                    break;
                // The copy buttons are named as NumberChange tells them apart.
                case "BlueToothPrintCanvas":
                    var print = prefab.AddComponent<BlueToothPrintController>();
                    print.AddBtn.name = "Add";
                    print.MinusBtn.name = "Minus";
                    break;
                // A label row carries its PrintItem, whose minus button is the row's "Minus".
                case "PrintListController":
                    prefab.AddComponent<PrintListController>().ItemBase.AddComponent<PrintItem>().MinusBtn.name = "Minus";
                    break;
                // The brand logo sits in its own frame: CreatPrint.Awake shows or hides Ico's parent, not the label.
                case "CreatPrint":
                    var ico = prefab.AddComponent<CreatPrint>().Ico.transform;
                    var frame = new GameObject("Logo");
                    StandIn.MarkPlaceholder(frame);
                    frame.transform.SetParent(prefab.transform, false);
                    ico.SetParent(frame.transform, false);
                    break;
                // The N-face icon is hidden until LoadProduct shows it for a product with variants.
                case "Prefabs/DIYProductBase": prefab.transform.Find("MainPanel/NFaceIco").gameObject.SetActive(false); break;
                // Buttons whose onClick calls their ButtonClick.Button_Click(button), which the scripts subscribe to.
                case "Prefabs/ZDYHPProduct": case "Prefabs/ZJBDXProduct": OrderContent.Clicks(prefab, "DeleteBtn"); break;
                case "Manage/PackageBase": OrderContent.Clicks(prefab, "ProductImage"); break;   // the order prefabs: OrderContent
                // A plan's paving shows its message only when none of its products is known.
                case "Manage/PavingBase": prefab.transform.Find("Message").gameObject.SetActive(false); break;
            }
        }

        /// <summary>A paving item (ManagePaving, OrderPaving): its product rows are laid out by MyGridLayoutGroup, one row each
        /// (a row is as wide as the list), and PavingItem numbers them and takes the list's height.</summary>
        static void PavingRows(string path, GameObject prefab)
        {
            if (path.EndsWith("/PavingBase"))
            {
                prefab.AddComponent<PavingItem>();
                prefab.transform.Find("ProductList").gameObject.AddComponent<MyGridLayoutGroup>();
            }
            else if (path.EndsWith("/PackageBase")) prefab.GetComponent<LayoutElement>().preferredWidth = ((RectTransform)prefab.transform).sizeDelta.x;
        }
    }
}
