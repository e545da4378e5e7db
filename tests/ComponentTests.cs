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
    // A load restarts the camera from the app's configuration; a file the camera library cannot
    // read goes to the relay with the point sets in use, and the camera images to the file server.
    [Fact]
    public void CameraConfigLoadsReportsAndRestarts()
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        string dir = TableApp.WorkDir + "/", saved = dir + "saved.cfg", bad = dir + "bad.cfg", text = "size 1\n" + new string('#', 4492);
        File.WriteAllText(dir + "good.cfg", "size 640 480\n" + string.Concat("xyuv".Select(k => k + string.Concat(Enumerable.Range(0, 31).Select(i => " " + i)) + "\n")));
        Assert.Equal(0, CameraConfigUtils.LoadConfig(dir + "good.cfg"));
        Assert.Equal(0, CameraConfigUtils.SaveConfig(saved));
        Assert.Contains(File.ReadAllLines(saved)[0], File.ReadAllText(ResourceMgr._Instance.cameraConfigPath));

        string images = Directory.CreateDirectory(dir + "LordeTraExt/SmartTable/image").FullName + "/";
        File.Copy(dir + "DefaultContent/1.jpg", images + "a.jpg");
        File.Copy(dir + "DefaultContent/3.png", images + "b.png");
        File.WriteAllText(bad, text);
        Assert.Equal(2, CameraConfigUtils.LoadConfig(bad));
        var sent = new List<string>();
        for (string m; sent.Count < 9 && (m = TableApp.NextSent("MSG_ERROR_LOAD_CONFIG", 5)) != null;)
            sent.Add((string)JsonMapper.ToObject(m)["MSG_ERROR_LOAD_CONFIG"]);
        Assert.Equal(new[] { "start:" + bad, text.Substring(0, 2000), text.Substring(2000, 2000), text.Substring(4000) }, sent.Take(4));
        Assert.Equal("X:[ " + string.Join(",", Enumerable.Range(0, 31).Select(i => "(" + i + ":" + (40 + 41 * i) + ")")) + "]", sent[4]);
        Assert.Equal("YUV", string.Concat(sent.Skip(5).Take(3).Select(s => s[0])));
        Assert.Equal("end:", sent[8]);
        Assert.True(TableApp.RunUntil(() => Directory.Exists(dir + "nginx/html/img/camera") && Directory.GetFiles(dir + "nginx/html/img/camera").Length == 2));
    }

    // Small components as a scene or prefab holds them.
    [Fact]
    public void SmallComponents()
    {
        TableApp.Start();
        TableApp.Run(0.1f);
        var root = Scenes.UI("Apps", null, typeof(Canvas));
        var button = Scenes.UI("Btn", root.transform, typeof(Image), typeof(PQButton)).GetComponent<PQButton>();
        button.longPressContainer = root.AddComponent<AppContainerControl>();
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);
        button.longPressContainer.isOpendOtherApp = true;
        App.Input("click Apps/Btn");
        Assert.Equal(0, clicks);

        // A triangle (0,0) (2,0) (0,2) in world units; the ocean camera shows 108 px a unit.
        var shape = Scenes.UI("Shape", null, typeof(PQPolygonImage)).GetComponent<PQPolygonImage>();
        shape.GetComponent<PolygonCollider2D>().points = new[] { Vector2.zero, new Vector2(2, 0), new Vector2(0, 2) };
        Func<int, int, bool> hits = (x, y) => shape.IsRaycastLocationValid(new Vector2(960 + x, 540 + y), Camera.main);
        Assert.Equal(new[] { true, false, false }, new[] { hits(54, 54), hits(162, 162), hits(-20, 54) });

        var addon = new GameObject("Shell");
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        new GameObject("Receiver", typeof(Lean.Touch.AddonReceiver)).SendMessage("RecieveAddon", addon, SendMessageOptions.RequireReceiver);
        Console.SetOut(stdout);
        TableApp.Run(0.05f);
        Assert.True(addon == null && log.ToString().Contains("Shell received"));

        string json = JsonUtility.ToJson(new Serialization<string>(new List<string> { "a", "b" }));
        Assert.Equal(new[] { "a", "b" }, JsonUtility.FromJson<Serialization<string>>(json).ToList());

        // What the serializer fills before it calls back: three keys, two textures.
        var dict = new PQIntTex2DDictionary();
        var t = new Texture2D(2, 2);
        Action<string, object> set = (f, v) => typeof(PQSerializeDictionary<int, Texture2D>).GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(dict, v);
        set("keys", new List<int> { 5, 9, 11 });
        set("values", new List<Texture2D> { t, t });
        dict.OnAfterDeserialize();
        Assert.Equal(new[] { 5, 9 }, dict.Keys);
        dict.useIndex = true;
        dict.OnAfterDeserialize();
        Assert.Equal(new[] { 0, 1 }, dict.Keys);
        Assert.Same(t, dict[1]);
    }
}
