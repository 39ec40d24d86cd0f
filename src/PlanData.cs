/// <summary>
/// 方案数据 (a saved plan: its row in plan.db and its folder)
/// </summary>
public class PlanData
{
    public string Plan_Id;
    public string Plan_Name;
    public string Scene_Number;
    public string Plan_Path;
    public string Plan_Time;

    public PlanData(string planId, string planName, string sceneNumber, string planPath, string planTime)
    {
        Plan_Id = planId;
        Plan_Name = planName;
        Scene_Number = sceneNumber;
        Plan_Path = planPath;
        Plan_Time = planTime;
    }
}
