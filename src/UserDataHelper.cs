using System;
using System.Data;
using Microsoft.Data.Sqlite;

/// <summary>
/// 当前登录用户的数据, and the user's plan database (User/<user>/plan.db).
/// Plans are written by the 3D designer; this app lists, deletes and checks them.
/// </summary>
public static class UserDataHelper
{
    public static string User_Name = string.Empty;
    public static string Brand = string.Empty;
    public static string Brand_Name = string.Empty;
    public static string PeopleName = string.Empty;
    public static string PhoneNumber = string.Empty;
    public static string Sex = string.Empty;
    public static string Loginway = string.Empty;
    public static string Permissions = string.Empty;
    public static string Role = string.Empty;
    public static DateTime ExpirationTime;

    const string Schema = "CREATE TABLE IF NOT EXISTS plan (id INTEGER PRIMARY KEY AUTOINCREMENT, plan_name TEXT UNIQUE, scene_number TEXT, plan_time TEXT);";

    public static void CreatUserSceneDataBase()
    {
        Open().Close();
    }

    /// <summary>
    /// Every plan: columns id, plan_name, scene_number, plan_time (empty without a database).
    /// </summary>
    public static DataTable GetPlan()
    {
        using (SqliteConnection connection = Open())
        {
            return DataHelper.Query(connection, "SELECT id, plan_name, scene_number, plan_time FROM plan ORDER BY id");
        }
    }

    public static bool DeletePlan(string planName)
    {
        using (SqliteConnection connection = Open())
        {
            return DataHelper.Execute(connection, "DELETE FROM plan WHERE plan_name = $0", planName) > 0;
        }
    }

    /// <summary>
    /// Whether a plan still uses that scene.
    /// </summary>
    public static bool ExistsSceneNumber(string sceneNumber)
    {
        using (SqliteConnection connection = Open())
        {
            return DataHelper.Query(connection, "SELECT id FROM plan WHERE scene_number = $0", sceneNumber).Rows.Count > 0;
        }
    }

    static SqliteConnection Open()
    {
        return DataHelper.Open(GlobalClass.GetUser_FilePath() + "/plan.db", Schema);
    }
}
