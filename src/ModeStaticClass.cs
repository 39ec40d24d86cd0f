/*
 * Reports PSB mode by checking, on every read, whether psbproduct.xml exists in the XML folder.
 * ModeClass is the shared instance.
 */
using System.IO;

/// <summary>
/// 运行模式：品牌有 psbproduct.xml 时为品色比模式
/// </summary>
public class ModeStaticClass
{
    public static ModeStaticClass ModeClass = new ModeStaticClass();

    public bool IsPSB
    {
        get { return File.Exists(GlobalClass.GetXml_Path() + "/psbproduct.xml"); }
    }
}
