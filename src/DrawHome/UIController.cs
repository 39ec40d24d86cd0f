/*
 * The static field keeps the value across scene loads, independent of any instance.
 */
using UnityEngine;

namespace DrawHome
{
    /// <summary>
    /// 画图引擎界面：要还原的方案场景编号
    /// </summary>
    public class UIController : MonoBehaviour
    {
        public static string PlanId = string.Empty;
    }
}
