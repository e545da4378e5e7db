using System;
using System.IO;
using System.Linq;
using LitJson;
using LordeTra;
using LordeTra.Phone;
using LordeTraExample;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// What a Unity scene places (a component on an object, its fields set) or another program calls,
// and nothing in the scripts or the example does: placed or called after the app's start.
public class ComponentTests
{
    // A good file loads and saves the camera's configuration; a file the camera library cannot
    // read returns 2 and goes to the relay in parts of 2000 characters.
    [Fact]
    public void CameraConfigLoadsSavesAndReportsABadFile()
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        string dir = TableApp.WorkDir + "/", saved = dir + "saved.cfg", bad = dir + "bad.cfg", text = "size 1\n" + new string('#', 2493);
        File.WriteAllText(dir + "good.cfg", "size 640 480\n" + string.Concat("xyuv".Select(k => k + string.Concat(Enumerable.Range(0, 31).Select(i => " " + i)) + "\n")));
        Assert.Equal(0, CameraConfigUtils.LoadConfig(dir + "good.cfg"));
        Assert.Equal(0, CameraConfigUtils.SaveConfig(saved));
        Assert.Contains(File.ReadAllLines(saved)[0], File.ReadAllText(ResourceMgr._Instance.cameraConfigPath));

        Directory.CreateDirectory(dir + "LordeTraExt/SmartTable/image");
        File.WriteAllText(bad, text);
        Assert.Equal(2, CameraConfigUtils.LoadConfig(bad));
        var sent = Enumerable.Range(0, 3).Select(i => (string)JsonMapper.ToObject(TableApp.NextSent("MSG_ERROR_LOAD_CONFIG", 5))["MSG_ERROR_LOAD_CONFIG"]).ToArray();
        Assert.Equal(new[] { "start:" + bad, text.Substring(0, 2000), text.Substring(2000) }, sent);
        Assert.Equal(1, CameraConfigUtils.LoadConfig(dir + "missing.cfg"));
    }

    // A spinner turns at its speed; a painter paints under the held mouse button.
    [Fact]
    public void SpinnerTurnsAndPainterPaints()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.1f);
        var spin = new GameObject("Spinner").AddComponent<PQRotate>();
        spin.speed = 90;
        var writer = new GameObject("Board", typeof(SpriteRenderer)).AddComponent<PQWriter>();
        writer.width = 64;
        writer.height = 32;
        TableApp.Run(1);
        Assert.Equal(90, spin.transform.localEulerAngles.z, 0);

        var tex = (Texture2D)writer.GetComponent<Renderer>().sharedMaterial.mainTexture;
        EngineHost.SetMouse(new Vector3(10, 20, 0), true);
        TableApp.Run(0.05f);
        EngineHost.SetMouse(new Vector3(11, 20, 0), false);
        TableApp.Run(0.05f);
        Assert.Equal("RGBA(0.502, 0.000, 0.502, 1.000)", tex.GetPixel(10, 20).ToString());
        Assert.Equal(Color.white, tex.GetPixel(11, 20));
    }

    // SetMedia plays the named video from StreamingAssets on the RawImage.
    [Fact]
    public void SeaBottomPlaysTheNamedVideo()
    {
        TableApp.Start(relay: false);
        File.WriteAllBytes(Path.Combine(TableApp.Assets, "StreamingAssets/seabottom-test.mp4"), new byte[16]);
        TableApp.Run(0.1f);
        var go = Scenes.UI("SeaBottom", GameObject.Find("Scene/OceanCanvas").transform, typeof(RawImage), typeof(MediaPlayer), typeof(SeaBottomMedia));
        var sea = go.GetComponent<SeaBottomMedia>();
        sea.rawImage = go.GetComponent<RawImage>();
        sea.mediaPlayer = go.GetComponent<MediaPlayer>();
        AssetBundleMgr._Instance.LoadBundle("lordetra.common");
        sea.SetMedia("seabottom-test.mp4");
        TableApp.Run(0.2f);
        Assert.True(sea.rawImage.enabled && sea.rawImage.texture != null);
        Assert.Same(sea.mediaPlayer.TextureProducer.GetTexture(), sea.rawImage.texture);
    }

    // A LocalizationProxy translates the Texts below it, inactive ones too; a text with no entry
    // stays. An AddonReceiver destroys the addon it is sent and logs it.
    [Fact]
    public void ProxyTranslatesAndReceiverTakesAddons()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.1f);
        var panel = Scenes.UI("Panel", GameObject.Find("Scene/SettingCanvas").transform);
        panel.SetActive(false);
        var hidden = Scenes.UI("Hidden", panel.transform);
        hidden.SetActive(false);
        Text label = Scenes.UI("Label", hidden.transform, typeof(Text)).GetComponent<Text>(), other = Scenes.UI("Other", panel.transform, typeof(Text)).GetComponent<Text>();
        label.text = "请先上传文件.";
        other.text = "没有这句";
        panel.AddComponent<LocalizationProxy>();
        panel.SetActive(true);
        Assert.Equal(new[] { "Please upload the files first.", "没有这句" }, new[] { label.text, other.text });

        var addon = new GameObject("Shell");
        string log = TableApp.Logged(() => new GameObject("Receiver", typeof(Lean.Touch.AddonReceiver)).SendMessage("RecieveAddon", addon, SendMessageOptions.RequireReceiver));
        TableApp.Run(0.05f);
        Assert.True(addon == null && log.Contains("Shell received"));
    }

    // A polygon image takes touches inside its collider's outline only; a file item shows its
    // select image and calls back when clicked, unless it is a JPG.
    [Fact]
    public void PolygonImageHitsAndFileItemClicks()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.1f);
        // A triangle (0,0) (2,0) (0,2) in world units; the ocean camera shows 108 px a unit.
        var shape = Scenes.UI("Shape", null, typeof(PQPolygonImage)).GetComponent<PQPolygonImage>();
        shape.GetComponent<PolygonCollider2D>().points = new[] { Vector2.zero, new Vector2(2, 0), new Vector2(0, 2) };
        Func<int, int, bool> hits = (x, y) => shape.IsRaycastLocationValid(new Vector2(960 + x, 540 + y), Camera.main);
        Assert.Equal(new[] { true, false, false }, new[] { hits(54, 54), hits(162, 162), hits(-20, 54) });
        // On an overlay canvas there is no camera: screen pixels are world units.
        Assert.Equal(new[] { true, false }, new[] { shape.IsRaycastLocationValid(new Vector2(1, 0.5f), null), shape.IsRaycastLocationValid(new Vector2(3, 0), null) });

        var files = Scenes.UI("Files", null, typeof(Canvas));
        FileContentItem picked = null;
        var file = Scenes.UI("Item", files.transform, typeof(Image), typeof(Button), typeof(FileContentItem)).GetComponent<FileContentItem>();
        file.button = file.GetComponent<Button>();
        file.m_SelectImage = Scenes.UI("Select", file.transform, typeof(Image)).GetComponent<Image>();
        file.m_SelectImage.gameObject.SetActive(false);
        file.curFileType = FileContentItem.FileType.JPG;
        file.callBack = item => picked = item;
        TableApp.Run(0.1f);
        App.Input("click Files/Item");
        Assert.True(picked == null && !file.m_SelectImage.gameObject.activeSelf);
        file.curFileType = FileContentItem.FileType.PDF;
        App.Input("click Files/Item");
        Assert.True(picked == file && file.m_SelectImage.gameObject.activeSelf);
    }

    // ShowCodeDirect shows qrcode.png; a missing image is logged and nothing is shown.
    [Fact]
    public void AStoredCodeIsShownOrItsAbsenceLogged()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.1f);
        Assert.Contains("二维码显示失败： ", TableApp.Logged(() =>
        {
            Boot.me.QrCode.ShowCodeDirect();
            System.Threading.Thread.Sleep(300); // the file is read on another thread
            TableApp.Run(0.2f);
        }));
        Assert.Null(QRCodeTests.Code.texture);
        File.WriteAllBytes(Path.Combine(TableApp.WorkDir, "qrcode.png"), new Texture2D(12, 12).EncodeToPNG());
        Boot.me.QrCode.ShowCodeDirect();
        Assert.True(TableApp.RunUntil(() => QRCodeTests.Code.texture != null, 2));
        Assert.Equal(12, QRCodeTests.Code.texture.width);
    }

    // A JSON list becomes textures by id from the (foreign) read server (missing files left out); a
    // profile is written once and then kept while its JSON is the same. An upload asked for while
    // another runs is refused and the running one keeps its callback; an image over 5 MB is not sent.
    [Fact]
    public void WebHelpersFetchTexturesAndKeepProfiles()
    {
        string read = HttpManager.remoteOuterReadUrl;
        try
        {
            TableApp.Start();
            Assert.NotNull(TableApp.NextSent("tableid"));
            HttpManager.remoteOuterReadUrl = HttpManager.localreadUrl;
            PQIntTex2DDictionary got = null;
            HttpManager.me.createSpritesFromWeb("{\"a\":{\"id\":5,\"name\":\"3.png\"},\"b\":{\"id\":6,\"name\":\"none.png\"},\"c\":{\"id\":7,\"name\":\"1.jpg\"}}",
                d => got = d, "11234568");
            Assert.True(TableApp.RunUntil(() => got != null));
            Assert.Equal(new[] { 5, 7 }, got.Keys);
            var png = new Texture2D(2, 2);
            png.LoadImage(File.ReadAllBytes(Path.Combine(TableApp.WorkDir, "nginx/html/img/11234568/3.png")));
            Assert.Equal(png.width, got[5].width);
        }
        finally { HttpManager.remoteOuterReadUrl = read; }

        string big = Path.Combine(TableApp.WorkDir, "big.png");
        File.WriteAllBytes(big, new byte[5 * 1024 * 1024 + 1]);
        var said = new System.Collections.Generic.List<string>();
        HttpManager.me.Upload(new[] { big }, "camera", (ok, m) => said.Add(ok + " " + m));
        HttpManager.me.Upload(new[] { big }, "camera", (ok, m) => said.Add("second " + m));
        Assert.True(TableApp.RunUntil(() => !HttpManager.me.uploading && said.Count > 2));
        Assert.Equal(new[] { "second precheck|The file is being uploaded, please wait.", "False big.png exceeds the 5 MB limit", "True " }, said);

        var web = HttpManager.me;
        Assert.False(web.CheckOrWriteProfile("cups", "{\"a\":1,\"b\":[1,2]}"));
        Assert.True(web.CheckOrWriteProfile("cups", "{ \"a\" : 1, \"b\" : [ 1, 2 ] }"));
        Assert.False(web.CheckOrWriteProfile("cups", "{\"a\":2,\"b\":[1,2]}"));
        Assert.Equal("{\"a\":2,\"b\":[1,2]}", PlayerPrefs.GetString("cups"));
    }

    // Random points lie in the main camera's view, at the given height.
    [Fact]
    public void RandomPointsLieInTheView()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.1f);
        // 1920 x 1080 with 10 px padding, seen from 50 up with the far plane at 1000: ±48.25, ±27.25.
        Camera.main.transform.position = new Vector3(0, 50, 0);
        for (int i = 0; i < 50; i++)
        {
            Vector3 p = CameraViewManager._Instance.GetRandomPosInView(7);
            Assert.True(Mathf.Abs(p.x) <= 48.25f && Mathf.Abs(p.z) <= 27.25f && p.y == 7, p.ToString());
        }
    }
}
