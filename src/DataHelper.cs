/*
 * Stores scenes, the remembered login and offline user data in SQLite. Each static method goes
 * through Run, which opens a fresh DataHelper, runs one SQL text and closes the connection again.
 * Instance methods share the constructor's connection until Close. Values are bound as $0, $1...
 * parameters, and results come back as DataTables with text in every cell.
 */
using System;
using System.Data;
using Microsoft.Data.Sqlite;

/// <summary>
/// 应用数据库 (app.db): the scenes of the manifest, the remembered login and the users for offline login.
/// Instances keep one connection open (new DataHelper() ... Close()); they run on worker threads too,
/// so only GlobalClass.persistentDataPath is used here, never Application.
/// </summary>
public class DataHelper
{
    /// <summary>
    /// Every statement uses IF NOT EXISTS, so running the schema on each open leaves an existing
    /// file's tables and rows as they are.
    /// </summary>
    const string Schema =
        "CREATE TABLE IF NOT EXISTS scene (id TEXT PRIMARY KEY, scene_name TEXT, scene_src TEXT, scene_version TEXT, scene_text TEXT," +
        " function_space TEXT, space_style TEXT, product_cate TEXT, scene_url TEXT, scene_title TEXT, scene_istour TEXT," +
        " scene_clicksum TEXT, scene_area TEXT, scene_vip TEXT, scene_layout TEXT);" +
        "CREATE TABLE IF NOT EXISTS login_user (user_name TEXT, password TEXT);" +
        "CREATE TABLE IF NOT EXISTS user_info (user_name TEXT PRIMARY KEY, password TEXT, brand TEXT, brand_name TEXT," +
        " permissions TEXT, expiration_time TEXT, role TEXT, offline_num TEXT);";

    private SqliteConnection Connection;

    public DataHelper()
    {
        Connection = Open(GlobalClass.GetPath(GlobalClass.persistentDataPath) + "/app.db", Schema);
    }

    public bool ExistsScene(string id)
    {
        // True when a scene row with this id exists.
        return Query(Connection, "SELECT id FROM scene WHERE id = $0", id).Rows.Count > 0;
    }

    public void InsertScene(string id, string name, string src, string version, string text, string FunctionSpace, string SpaceStyle, string ProductCate, string url, string title, string istour, string usenum, string area, string scene_vip, string layout)
    {
        // The id is the primary key, so an existing scene with the same id is replaced rather than
        // duplicated. The values follow the scene table's column order.
        Execute(Connection, "INSERT OR REPLACE INTO scene VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14)",
            id, name, src, version, text, FunctionSpace, SpaceStyle, ProductCate, url, title, istour, usenum, area, scene_vip, layout);
    }

    public void Close()
    {
        Connection.Close();
    }

    public static void CreateAllSceneDataBase()
    {
        // Opening runs the schema, so this only makes sure the file and its tables exist.
        new DataHelper().Close();
    }

    public static string[] GetSceneStyleAndType(string sceneNumber)
    {
        // Falls back to two empty strings for an unknown scene, so callers can always index [0]
        // and [1].
        return FirstRow(Run("SELECT space_style, function_space FROM scene WHERE id = $0", sceneNumber)) ?? new string[] { string.Empty, string.Empty };
    }

    public static DataTable SelectSceneBySceneNumber(string sceneNumber)
    {
        return Run("SELECT * FROM scene WHERE id = $0", sceneNumber);
    }

    public static DataTable GetSceneClick()
    {
        return Run("SELECT id, scene_clicksum FROM scene");
    }

    public static void DeleteAllScene()
    {
        // Run serves plain statements too: the reader executes the DELETE and Query returns an
        // empty table.
        Run("DELETE FROM scene");
    }

    /// <summary>
    /// The remembered login: {user name, encrypted password}, both empty when none.
    /// </summary>
    public static string[] GetLoginUser()
    {
        return FirstRow(Run("SELECT user_name, password FROM login_user")) ?? new string[] { string.Empty, string.Empty };
    }

    public static void SetLoginUser(string userName, string encryptedPassword)
    {
        // Both statements run in one command, so login_user holds at most one row, the last login
        // saved.
        Run("DELETE FROM login_user; INSERT INTO login_user VALUES ($0, $1)", userName, encryptedPassword);
    }

    /// <summary>
    /// {password MD5, brand, brand name, permissions, expiration time, role, offline login count}, or null for an unknown user.
    /// </summary>
    public static string[] GetUserInformation(string userName)
    {
        return FirstRow(Run("SELECT password, brand, brand_name, permissions, expiration_time, role, offline_num FROM user_info WHERE user_name = $0", userName));
    }

    public static void SetUserInformation(string userName, string passwordMd5, string brand, string brandName, string permissions, string expirationTime, string role, string offlineNum)
    {
        // user_name is the primary key, so saving a known user overwrites that user's row.
        Run("INSERT OR REPLACE INTO user_info VALUES ($0, $1, $2, $3, $4, $5, $6, $7)", userName, passwordMd5, brand, brandName, permissions, expirationTime, role, offlineNum);
    }

    public static void SetOfflineNum(string userName, string num)
    {
        // $0 is bound to the user name and $1 to the count, following the argument order rather
        // than their order in the SQL.
        Run("UPDATE user_info SET offline_num = $1 WHERE user_name = $0", userName, num);
    }

    //在应用数据库上执行一条语句
    static DataTable Run(string sql, params string[] values)
    {
        DataHelper helper = new DataHelper();
        // The connection is closed before returning; the DataTable holds copies of the values, so
        // it stays usable.
        DataTable table = Query(helper.Connection, sql, values);
        helper.Close();
        return table;
    }

    //第一行的值，没有时为 null
    static string[] FirstRow(DataTable table)
    {
        // Returns the row's cells, already text, as a string array in column order.
        return table.Rows.Count == 0 ? null : Array.ConvertAll(table.Rows[0].ItemArray, value => value.ToString());
    }

    /// <summary>
    /// Opens (creating if missing) the SQLite file with its tables.
    /// </summary>
    internal static SqliteConnection Open(string path, string schema)
    {
        // With pooling off, closing releases the file rather than keeping the connection cached.
        SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        connection.Open();
        Execute(connection, schema);
        return connection;
    }

    internal static int Execute(SqliteConnection connection, string sql, params string[] values)
    {
        using (SqliteCommand command = Command(connection, sql, values))
        {
            return command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Runs the SQL ($0, $1... take the values) and returns the rows, every value as text.
    /// </summary>
    internal static DataTable Query(SqliteConnection connection, string sql, params string[] values)
    {
        DataTable table = new DataTable();
        using (SqliteCommand command = Command(connection, sql, values))
        using (SqliteDataReader reader = command.ExecuteReader())
        {
            // Column names come from the reader, so SELECT * yields the table's own column names.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                table.Columns.Add(reader.GetName(i));
            }
            while (reader.Read())
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // SQL NULL becomes an empty string, so callers never see DBNull.
                    row[i] = reader.IsDBNull(i) ? string.Empty : reader.GetValue(i).ToString();
                }
                table.Rows.Add(row);
            }
        }
        return table;
    }

    static SqliteCommand Command(SqliteConnection connection, string sql, string[] values)
    {
        SqliteCommand command = connection.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
        {
            // Each name is "$" plus the index, so values[0] binds $0, values[1] binds $1, and so
            // on.
            command.Parameters.AddWithValue("$" + i, values[i]);
        }
        return command;
    }
}
