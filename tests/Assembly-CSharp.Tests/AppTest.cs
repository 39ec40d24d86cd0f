using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each test gets the server stand-in on a free port with a fresh copy of the seed data, a fresh
/// STANDIN_DATA folder, a reset engine and reset static state of the app, and the Player's scene builder; then it acts
/// as a person does, through the Player's commands.
/// </summary>
public abstract class AppTest : IDisposable
{
    /// <summary>This test's temporary folder: Server (the server's data) and Data (the stand-in's data root).</summary>
    protected readonly string Temp = Path.Combine(Path.GetTempPath(), "apptest-" + Guid.NewGuid().ToString("N"));
    protected string ServerData => Path.Combine(Temp, "Server");
    protected string DataRoot => Path.Combine(Temp, "Data");
    /// <summary>The server stand-in of this test (its state: users, orders, requests…).</summary>
    protected readonly Server.BackEnd BackEnd;
    /// <summary>The share link of product 101 (its QR codes and labels carry it).</summary>
    protected const string Url101 = "https://app.vendor.example/front/?a=product&id=101&brandid=brand01";

    protected AppTest()
    {
        CopyFolder(SeedData(), ServerData);
        StandIn.Reset();
        StandIn.DataRoot = DataRoot;
        ResetStatics();
        BackEnd = Server.BackEnd.Start(ServerData, 0);
        StandIn.ServerOverride = BackEnd.Origin;
        Scenes.Install();
    }

    public virtual void Dispose()
    {
        StandIn.Reset();
        BackEnd.Stop();
        try { Directory.Delete(Temp, true); } catch (IOException) { }
    }

    /// <summary>The server's seed data: copied beside the tests by the Server project, else found in the repository.</summary>
    static string SeedData()
    {
        string copied = Path.Combine(AppContext.BaseDirectory, "data");
        if (Directory.Exists(copied)) return copied;
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string seed = Path.Combine(dir.FullName, "stubs", "Server", "data");
            if (Directory.Exists(seed)) return seed;
        }
        throw new DirectoryNotFoundException("stubs/Server/data");
    }

    static void CopyFolder(string from, string to)
    {
        foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, dir)));
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(to, Path.GetRelativePath(from, file)));
    }

    /// <summary>The app's static fields as its start left them (taken once: .NET runs a type initializer only once).</summary>
    static readonly List<(FieldInfo Field, object Value)> Initial = InitialStatics();

    static List<(FieldInfo, object)> InitialStatics()
    {
        var fields = new List<(FieldInfo, object)>();
        foreach (var type in typeof(GlobalClass).Assembly.GetTypes())
        {
            if (type.Name.StartsWith("<") || type.ContainsGenericParameters) continue;
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!field.IsLiteral && !field.IsInitOnly) fields.Add((field, field.GetValue(null)));
        }
        return fields;
    }

    /// <summary>Static state of the app's classes (GlobalClass, UserDataHelper, the Init singletons…) back to its start;
    /// a collection or an object of the app's own classes that an initializer made is made afresh.</summary>
    static void ResetStatics()
    {
        foreach (var (field, value) in Initial)
        {
            var type = value?.GetType();
            bool fresh = type != null && !type.IsArray && !(value is UnityEngine.Object)
                && (value is ICollection || type.Assembly == typeof(GlobalClass).Assembly) && type.GetConstructor(Type.EmptyTypes) != null;
            field.SetValue(null, fresh ? Activator.CreateInstance(type) : value);
        }
    }

    // What a person does, as the Player's commands do it.
    protected void Load(string scene) { SceneManager.LoadScene(scene); Frames(3); }
    protected GameObject Find(string path) => Commands.Find(path);
    protected T Find<T>(string path) where T : Component => Find(path).GetComponents<T>().FirstOrDefault()
        ?? throw new InvalidOperationException(path + " has no " + typeof(T).Name);
    protected void Set(string path, string value) { Commands.Set(path, value); Frames(1); }
    protected object Call(string path, string componentMethod, params object[] args)
    {
        var result = Commands.Call(path, componentMethod, args);
        Frames(1);
        return result;
    }
    /// <summary>Clicks the object at that path (its button, toggle or pointer handlers) and runs some frames.</summary>
    protected void Click(string path, int frames = 3) { StandIn.Pointer(Find(path), "click"); Frames(frames); }
    protected string Text(string path) => Find<Text>(path).text;
    /// <summary>Opens a product of the PeiZhuan scene's product page.</summary>
    protected void OpenProduct(string id) => Click("Product/PPage/List/" + id);
    /// <summary>The names of the active children of the object at that path.</summary>
    protected string[] Children(string path) => Find(path).transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => c.name).ToArray();
    protected string Show(string path = null) => Commands.Show(path);
    protected void Run(float seconds) => StandIn.Run(seconds);
    protected void Frames(int n) { for (int i = 0; i < n; i++) StandIn.Frame(); }
    protected bool RunUntil(Func<bool> condition, float maxSeconds = 60)
    {
        StandIn.RunUntil(condition, maxSeconds);
        return condition();
    }

    /// <summary>The open message, waiting and notice boxes, one line each (as the Player's show lists them); Boxes joins them.</summary>
    protected string[] OpenBoxes => Commands.OpenBoxes().ToArray();
    protected string Boxes => string.Join(" | ", OpenBoxes);

    /// <summary>Clicks the button with that caption on the newest open message box.</summary>
    protected void AnswerBox(string buttonCaption)
    {
        var box = StandIn.Roots.LastOrDefault(r => r != null && r.activeSelf && r.name == "UguiMessageBox")
            ?? throw new InvalidOperationException("no message box is open");
        var button = box.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.gameObject.activeInHierarchy
            && b.GetComponentsInChildren<Text>(true).Any(t => t.text == buttonCaption))
            ?? throw new InvalidOperationException("no button " + buttonCaption + " on " + Boxes);
        StandIn.Pointer(button.gameObject, "click");
        Frames(1);
    }

    protected bool SceneLoaded(string root) => StandIn.Roots.Any(r => r != null && r.name == root);

    /// <summary>Logs in from the Login scene; runs until a message box opens (the download question, or an error) or PeiZhuan is loaded.</summary>
    protected void LoginAs(string user, string password)
    {
        if (!SceneLoaded("LoginController")) Load("Login");
        Set("LoginController/LoginWindows/UserNameInputField", user);
        Set("LoginController/LoginWindows/PassWordInputField", password);
        Call("LoginController", "LoginController.Login_Click");
        RunUntil(() => UguiMessageBox.IsShow || SceneLoaded("MenuController"), 60);
    }

    /// <summary>Logs in online, takes the first download (sync) and runs until the PeiZhuan scene is up; throws with the open boxes otherwise.</summary>
    protected void EnterAppAs(string user, string password)
    {
        LoginAs(user, password);
        if (!SceneLoaded("MenuController")) AnswerBox("Download");
        if (!RunUntil(() => SceneLoaded("MenuController"), 120))
            throw new InvalidOperationException("PeiZhuan not loaded: " + Boxes);
        Frames(5);
    }

    /// <summary>Types the digits drawn in the open captcha box (read from the server unless given) and sends them;
    /// runs until the box closes or a message opens.</summary>
    protected void AnswerCaptcha(string captchaKey, string digits = null)
    {
        Assert.True(RunUntil(() => Find<RawImage>("ImageCodeCanvas/CodeImage").texture != null, 10));
        Set("ImageCodeCanvas/CodeInputField", digits ?? BackEnd.Captchas[captchaKey]);
        Call("ImageCodeCanvas", "ImageCodeView.Sumbit");
        RunUntil(() => !SceneLoaded("ImageCodeCanvas") || UguiMessageBox.IsShow, 10);
    }

    /// <summary>The scene's version in the app's database, which a plan's restore asks of the downloaded file.</summary>
    protected static string SceneVersion(string scene) => DataHelper.SelectSceneBySceneNumber(scene).Rows[0]["scene_version"].ToString();

    /// <summary>A plan as the 3D designer leaves it: its row in the user's plan.db and its folder with SceneImage.jpg and paving.xml.</summary>
    protected static string AddPlan(string name, string scene, string paving, string time = "2026-12-10 10:00")
    {
        UserDataHelper.CreatUserSceneDataBase();
        using (var db = new SqliteConnection("Data Source=" + GlobalClass.GetUser_FilePath() + "/plan.db;Pooling=false"))
        {
            db.Open();
            var insert = db.CreateCommand();
            insert.CommandText = "INSERT INTO plan (plan_name, scene_number, plan_time) VALUES ($n, $s, $t)";
            insert.Parameters.AddWithValue("$n", name);
            insert.Parameters.AddWithValue("$s", scene);
            insert.Parameters.AddWithValue("$t", time);
            insert.ExecuteNonQuery();
        }
        string dir = Path.Combine(GlobalClass.GetUserPlan_Path(), name);
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "SceneImage.jpg"), new Texture2D(80, 60).EncodeToJPG());
        File.WriteAllText(Path.Combine(dir, "paving.xml"), paving);
        return dir;
    }

    /// <summary>The picture in that file, or null when it does not decode.</summary>
    protected static Texture2D Picture(string file)
    {
        var tex = new Texture2D(2, 2);
        return tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
    }

    /// <summary>The text of the QR code in the picture (ZXing), or null.</summary>
    protected static string DecodeQR(Texture2D tex)
    {
        var pixels = tex.GetPixels32();
        var bytes = new byte[pixels.Length * 4];
        for (int i = 0; i < pixels.Length; i++) { bytes[4 * i] = pixels[i].r; bytes[4 * i + 1] = pixels[i].g; bytes[4 * i + 2] = pixels[i].b; bytes[4 * i + 3] = 255; }
        var reader = new ZXing.BarcodeReaderGeneric();
        reader.Options.TryHarder = true;
        return reader.Decode(new ZXing.RGBLuminanceSource(bytes, tex.width, tex.height, ZXing.RGBLuminanceSource.BitmapFormat.RGBA32))?.Text;
    }
}
