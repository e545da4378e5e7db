using System;
using System.Drawing;
using System.IO;
using LordeTra;
using LordeTra.Phone;
using LordeTraExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QRCodeTests
{
    static RawImage Code => GameObject.Find("Scene/PhoneCanvas/QRCode").GetComponent<RawImage>();

    static string Logged(Action action)
    {
        TextWriter was = Console.Out, wasError = Console.Error;
        var log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        try { action(); }
        finally { Console.SetOut(was); Console.SetError(wasError); }
        return log.ToString();
    }

    // Job 5: when the remote relay link opens, the join code of the saved table is written as
    // <tableId>h5code.jpg with the icon in its centre and shown.
    [Fact]
    public void TheJoinCodeIsMadeWhenTheRemoteLinkOpens()
    {
        Scenes.RemoteHost = "127.0.0.1";
        string[] urls = { HttpManager.remoteInterHttpUrl, HttpManager.remoteOuterHttpUrl, HttpManager.remoteInterReadUrl, HttpManager.remoteOuterReadUrl };
        try
        {
            TableApp.Start();
            TableApp.Run(0.04f);
            var icon = Boot.me.QrCode.icon;
            icon.SetPixels(Array.ConvertAll(icon.GetPixels(), c => UnityEngine.Color.red));
            string file = Path.Combine(TableApp.WorkDir, "11234568h5code.jpg");
            Assert.True(TableApp.RunUntil(() => Code.texture != null && File.Exists(file)));
            Assert.Equal(330, Code.texture.width);
            using (var bitmap = new Bitmap(file))
            {
                Assert.Equal(330, bitmap.Width);
                Assert.Equal(330, bitmap.Height);
                var centre = bitmap.GetPixel(165, 165);
                Assert.True(centre.R > 200 && centre.G < 60 && centre.B < 60, centre.ToString());
                var read = new ZXing.BarcodeReader().Decode(bitmap);
                Assert.Equal("https://qrsvc.example:3394//#11234568?" + System.Net.Dns.GetHostName(), read.Text);
            }
        }
        finally
        {
            Scenes.RemoteHost = null;
            HttpManager.remoteInterHttpUrl = urls[0];
            HttpManager.remoteOuterHttpUrl = urls[1];
            HttpManager.remoteInterReadUrl = urls[2];
            HttpManager.remoteOuterReadUrl = urls[3];
        }
    }

    // ShowCodeDirect shows qrcode.png; a missing image is logged and nothing is shown.
    [Fact]
    public void AStoredCodeIsShownOrItsAbsenceLogged()
    {
        TableApp.Start();
        TableApp.Run(0.1f);
        string log = Logged(() =>
        {
            Boot.me.QrCode.ShowCodeDirect();
            TableApp.Run(0.2f);
        });
        Assert.Contains("二维码显示失败： ", log);
        Assert.Null(Code.texture);
        File.WriteAllBytes(Path.Combine(TableApp.WorkDir, "qrcode.png"), new Texture2D(12, 12).EncodeToPNG());
        Boot.me.QrCode.ShowCodeDirect();
        Assert.True(TableApp.RunUntil(() => Code.texture != null, 2));
        Assert.Equal(12, Code.texture.width);
    }

    // Job 6: texts by key from LocalizationConfig.xml, the key itself (logged) when missing; a
    // LocalizationProxy translates every Text below it, inactive ones too.
    [Fact]
    public void TextsAreLocalised()
    {
        TableApp.Start();
        TableApp.Run(0.1f);
        var texts = PQLocalizationMgr._Instance;
        Assert.Equal("File loaded.", texts.GetText("文件加载成功."));
        Assert.Contains("没有这句", Logged(() => Assert.Equal("没有这句", texts.GetText("没有这句"))));

        var panel = Scenes.UI("Panel", GameObject.Find("Scene/SettingCanvas").transform);
        panel.SetActive(false);
        Scenes.UI("Label", panel.transform, typeof(Text)).GetComponent<Text>().text = "请先上传文件.";
        var hidden = Scenes.UI("Hidden", panel.transform);
        hidden.SetActive(false);
        Scenes.UI("Deep", hidden.transform, typeof(Text)).GetComponent<Text>().text = "文件上传完成.";
        panel.AddComponent<LocalizationProxy>();
        panel.SetActive(true);
        Assert.Equal("Please upload the files first.", panel.transform.Find("Label").GetComponent<Text>().text);
        Assert.Equal("Upload complete.", hidden.transform.Find("Deep").GetComponent<Text>().text);
    }

    // Job 7: a JSON list becomes textures by id from the read server (missing files left out);
    // a profile is stored and reported unchanged when its JSON is the same.
    [Fact]
    public void WebHelpersFetchTexturesAndKeepProfiles()
    {
        string read = HttpManager.remoteInterReadUrl;
        try
        {
            TableApp.Start();
            Assert.NotNull(TableApp.NextSent("tableid"));
            HttpManager.remoteInterReadUrl = HttpManager.localreadUrl;
            PQIntTex2DDictionary got = null;
            HttpManager.me.createSpritesFromWeb("{\"a\":{\"id\":5,\"name\":\"3.png\"},\"b\":{\"id\":6,\"name\":\"none.png\"},\"c\":{\"id\":7,\"name\":\"1.jpg\"}}",
                d => got = d, "11234568");
            Assert.True(TableApp.RunUntil(() => got != null));
            Assert.Equal(new[] { 5, 7 }, got.Keys);
            var png = new Texture2D(2, 2);
            png.LoadImage(File.ReadAllBytes(Path.Combine(TableApp.WorkDir, "nginx/html/img/11234568/3.png")));
            Assert.Equal(png.width, got[5].width);
        }
        finally { HttpManager.remoteInterReadUrl = read; }

        var web = HttpManager.me;
        Assert.False(web.CheckOrWriteProfile("cups", "{\"a\":1,\"b\":[1,2]}"));
        Assert.True(web.CheckOrWriteProfile("cups", "{ \"a\" : 1, \"b\" : [ 1, 2 ] }"));
        Assert.False(web.CheckOrWriteProfile("cups", "{\"a\":2,\"b\":[1,2]}"));
        Assert.Equal("{\"a\":2,\"b\":[1,2]}", PlayerPrefs.GetString("cups"));
    }
}
