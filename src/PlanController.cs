using UnityEngine;

/// <summary>
/// 方案还原参数（进入 DrawHome 场景前设置）
/// </summary>
public class PlanController : MonoBehaviour
{
    public static bool IsLoadPlan;
    public static string LoadPlanName = string.Empty;
}
