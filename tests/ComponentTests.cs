using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using LordeTra;
using LordeTra.Phone;
using LordeTraExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    static string Config() => "size 640 480\n" + string.Concat("xyuv".Select(k => k + " " + string.Join(" ", Enumerable.Range(0, 31)) + "\n"));

    // A calibration file the camera library cannot read: the file, the four point sets and end:
    // go to the relay, the camera images to the file server, and the camera restarts from the
    // app's own configuration.
    [Fact]
    public void FailedCameraConfigIsReportedAndTheCameraRestarts()
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        string dir = TableApp.WorkDir, good = Path.Combine(dir, "good.cfg"), saved = Path.Combine(dir, "saved.cfg");
        File.WriteAllText(good, Config());
        Assert.Equal(0, CameraConfigUtils.LoadConfig(good));
        Assert.Equal(0, CameraConfigUtils.SaveConfig(saved));
        string nps = File.ReadAllText(ResourceMgr._Instance.cameraConfigPath);
        Assert.Contains(File.ReadAllLines(saved)[0], nps);

        string images = Path.Combine(dir, "LordeTraExt/SmartTable/image");
        Directory.CreateDirectory(images);
        File.Copy(Path.Combine(dir, "DefaultContent/1.jpg"), Path.Combine(images, "cam1.jpg"));
        File.Copy(Path.Combine(dir, "DefaultContent/3.png"), Path.Combine(images, "cam2.png"));
        string bad = Path.Combine(dir, "bad.cfg"), text = "size 1\n" + new string('#', 4492);
        File.WriteAllText(bad, text);
        Assert.Equal(2, CameraConfigUtils.LoadConfig(bad));

        var sent = new List<string>();
        for (string m; sent.Count < 9 && (m = TableApp.NextSent("MSG_ERROR_LOAD_CONFIG", 5)) != null;)
            sent.Add((string)JsonMapper.ToObject(m)["MSG_ERROR_LOAD_CONFIG"]);
        string points = "[ " + string.Join(",", Enumerable.Range(0, 31).Select(i => "(" + i + ":" + (40 + 41 * i) + ")")) + "]";
        Assert.Equal(new[] { "start:" + bad, text.Substring(0, 2000), text.Substring(2000, 2000), text.Substring(4000) }, sent.Take(4));
        Assert.Equal("X:" + points, sent[4]);
        Assert.Equal(new[] { 'Y', 'U', 'V' }, sent.Skip(5).Take(3).Select(s => s[0]));
        Assert.Equal("end:", sent[8]);
        string uploaded = Path.Combine(dir, "nginx/html/img/camera");
        Assert.True(TableApp.RunUntil(() => Directory.Exists(uploaded) && Directory.GetFiles(uploaded).Length == 2));
        CameraConfigUtils.SaveConfig(saved);
        Assert.Contains(File.ReadAllLines(saved)[0], nps);
    }

    // Small components the scenes hold, as a prefab would hold them.
    [Fact]
    public void SmallComponents()
    {
        TableApp.Start();
        TableApp.Run(0.1f);
        var root = Scenes.UI("Apps", null, typeof(Canvas));
        var container = root.AddComponent<AppContainerControl>();
        var button = Scenes.UI("Btn", root.transform, typeof(Image), typeof(PQButton)).GetComponent<PQButton>();
        button.longPressContainer = container;
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);
        string app = Path.Combine(TableApp.WorkDir, "app.sh");
        File.WriteAllText(app, "#!/bin/sh\nsleep 0.3\n");
        System.Diagnostics.Process.Start("chmod", "+x " + app).WaitForExit();
        App.Input("click Apps/Btn");
        container.OpenApp(app);
        Assert.True(container.isOpendOtherApp);
        App.Input("click Apps/Btn");
        Assert.Equal(1, clicks);
        Assert.True(TableApp.RunUntil(() => !container.isOpendOtherApp, 5));
        App.Input("click Apps/Btn");
        Assert.Equal(2, clicks);

        // A triangle (0,0) (2,0) (0,2) in world units; the ocean camera shows 108 px a unit
        // around the screen centre.
        var shape = Scenes.UI("Shape", null, typeof(PQPolygonImage)).GetComponent<PQPolygonImage>();
        shape.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 2) };
        Assert.True(shape.IsRaycastLocationValid(new Vector2(960 + 54, 540 + 54), Camera.main));
        Assert.False(shape.IsRaycastLocationValid(new Vector2(960 + 162, 540 + 162), Camera.main));
        Assert.False(shape.IsRaycastLocationValid(new Vector2(960 - 20, 540 + 54), Camera.main));

        var receiver = new GameObject("Receiver", typeof(Lean.Touch.AddonReceiver));
        var addon = new GameObject("Shell");
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try { receiver.SendMessage("RecieveAddon", addon, SendMessageOptions.RequireReceiver); }
        finally { Console.SetOut(stdout); }
        TableApp.Run(0.05f);
        Assert.Contains("Shell received", log.ToString());
        Assert.True(addon == null);

        string json = JsonUtility.ToJson(new Serialization<string>(new List<string> { "a", "b" }));
        Assert.Equal(new[] { "a", "b" }, JsonUtility.FromJson<Serialization<string>>(json).ToList());

        var dict = new PQIntTex2DDictionary();
        Texture2D t1 = new Texture2D(1, 1), t2 = new Texture2D(2, 2);
        typeof(PQSerializeDictionary<int, Texture2D>).GetField("keys", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(dict, new List<int> { 5, 9, 11 });
        typeof(PQSerializeDictionary<int, Texture2D>).GetField("values", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(dict, new List<Texture2D> { t1, t2 });
        dict.OnAfterDeserialize();
        Assert.Equal(new[] { 5, 9 }, dict.Keys);
        Assert.Same(t2, dict[9]);
        dict.useIndex = true;
        dict.OnAfterDeserialize();
        Assert.Equal(new[] { 0, 1 }, dict.Keys);
        Assert.Same(t2, dict[1]);

        Assert.Equal(ToyType.OeParkV3, ScriptableObject.CreateInstance<PQSetting>().androidToyType);
        Assert.Null(ScriptableObject.CreateInstance<BottomIconsAsset>().allBottomIcons);
    }
}
