/*
 * Holds one paving entry: its name, its number and a list of product names, all set by the
 * constructor.
 */
using System.Collections;

/// <summary>
/// 铺贴信息 (one node of paving.xml)
/// </summary>
public class ModePavingInformation
{
    public string PavingName;
    public string PavingNum;
    public ArrayList ProductNames;

    public ModePavingInformation(string pavingName, string pavingNum, ArrayList productNames)
    {
        PavingName = pavingName;
        PavingNum = pavingNum;
        ProductNames = productNames;
    }
}
