/*
 * Checks two things the app produces after it starts: the join code image made once the remote
 * relay link opens, and text lookup by key. The first test points Scenes.RemoteHost at loopback
 * and, in finally, restores it along with the four static HttpManager addresses, so the changes do
 * not carry into other tests. Code finds the RawImage under the phone canvas that shows the join
 * code.
 */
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
    internal static RawImage Code => GameObject.Find("Scene/PhoneCanvas/QRCode").GetComponent<RawImage>();

    // Job 5: when the remote relay link opens, the join code of the saved table is written as
    // <tableId>h5code.jpg with the icon in its centre and shown.
    [Fact]
    public void TheJoinCodeIsMadeWhenTheRemoteLinkOpens()
    {
        Scenes.RemoteHost = "127.0.0.1";
        // Saved before the start, so the finally block can restore them whatever the app writes
        // into them.
        string[] urls = { HttpManager.remoteInterHttpUrl, HttpManager.remoteOuterHttpUrl, HttpManager.remoteInterReadUrl, HttpManager.remoteOuterReadUrl };
        try
        {
            TableApp.Start();
            TableApp.Run(0.04f);
            var icon = Boot.me.QrCode.icon;
            // The icon is painted solid red before the code is made, so the centre pixel can be
            // told apart from the black and white modules.
            icon.SetPixels(Array.ConvertAll(icon.GetPixels(), c => new UnityEngine.Color(1, 0, 0, 1)));
            string file = Path.Combine(TableApp.WorkDir, "11234568h5code.jpg");
            Assert.True(TableApp.RunUntil(() => Code.texture != null && File.Exists(file)));
            Assert.Equal(330, Code.texture.width);
            using (var bitmap = new Bitmap(file))
            {
                Assert.Equal(330, bitmap.Width);
                Assert.Equal(330, bitmap.Height);
                // 165 is half of 330, the centre of the image where the icon is placed.
                var centre = bitmap.GetPixel(165, 165);
                Assert.True(centre.R > 200 && centre.G < 60 && centre.B < 60, centre.ToString());
                // The code must still decode with the icon covering its centre, which QR error
                // correction allows.
                var read = new ZXing.BarcodeReader().Decode(bitmap);
                Assert.Equal("https://qrsvc.example:3394/#11234568?" + System.Net.Dns.GetHostName(), read.Text);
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

    // Job 6: texts by key from LocalizationConfig.xml, the key itself (logged) when missing.
    [Fact]
    public void TextsAreLocalised()
    {
        TableApp.Start();
        TableApp.Run(0.1f);
        var texts = PQLocalizationMgr._Instance;
        Assert.Equal("File loaded.", texts.GetText("文件加载成功."));
        // Logged collects the log written during the lookup: a missing key is returned as it is
        // and also shows up in the log.
        Assert.Contains("没有这句", TableApp.Logged(() => Assert.Equal("没有这句", texts.GetText("没有这句"))));
    }
}
