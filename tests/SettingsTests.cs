using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LordeTraExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    const string Page = "Scene/SettingCanvas/SettingPanel/PhoneIdentifySetting";
    const string Synced = "End of synchronization resource.";
    static string Img => Path.Combine(TableApp.WorkDir, "nginx/html/img/11234568");
    static string Pick => Directory.CreateDirectory(Path.Combine(TableApp.WorkDir, "pick")).FullName;

    static Transform Row(int i) => GameObject.Find(Page + "/Row" + i).transform;
    static string Tip => GameObject.Find(Page + "/Tip").GetComponent<Text>().text;
    static int ServerFiles => Directory.GetFiles(Img).Length;

    static string MakeImage(string path, int junk = 0)
    {
        var png = new Texture2D(8, 8).EncodeToPNG();
        File.WriteAllBytes(path, png);
        using (var f = File.OpenWrite(path)) f.SetLength(png.Length + junk);
        return path;
    }

    // A PDF of blank pages, each wider than the one before (pdftoppm rebuilds the missing cross-reference table).
    static string MakePdf(string path, int pages)
    {
        var kids = new StringBuilder();
        var objs = new StringBuilder();
        for (int i = 0; i < pages; i++)
        {
            kids.Append(3 + i).Append(" 0 R ");
            objs.Append(3 + i).Append(" 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 ").Append(10 + i).Append(" 10]>>endobj\n");
        }
        File.WriteAllText(path, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[" + kids + "]/Count " + pages
            + ">>endobj\n" + objs + "trailer<</Root 1 0 R>>\n%%EOF\n");
        return path;
    }

    // Starts the app, waits for the relay link and opens the phone content page until its list is shown.
    static void OpenPage(int extraFiles = 0, bool open = true)
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        for (int i = 0; i < extraFiles; i++) File.Copy(Path.Combine(Img, "1.jpg"), Path.Combine(Img, "x" + i + ".jpg"));
        App.Input("click Scene/SettingCanvas/SettingBtn");
        if (!open) return;
        App.Input("click Scene/SettingCanvas/SettingPanel/PhoneBtn");
        Assert.True(TableApp.RunUntil(() => Tip == Synced && Row(0).childCount == ServerFiles), Tip);
    }

    static void Choose(string selection, Transform addButton)
    {
        Environment.SetEnvironmentVariable("PQ_OPENFILE", selection);
        EngineHost.Click(addButton.gameObject);
    }

    static void Click(string name) => App.Input("click " + Page + "/" + name);

    static string NextReset(float seconds = 10) => TableApp.NextSent("{\"reset\":\"\"}", seconds);

    // The file server answers the request (getPicList_<table>_table…) with 503 until this is closed.
    static IDisposable Refuse(string request)
    {
        var down = new HttpListener();
        down.Prefixes.Add("http://127.0.0.1:3391/fileServer/" + request + "/");
        down.Start();
        new Thread(() =>
        {
            try { while (true) { var c = down.GetContext(); c.Response.StatusCode = 503; c.Response.Close(); } }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        return down;
    }

    // Job 1: list, edit, add images and videos, remove server items before new ones and then a new
    // image (the keys of new items follow removals), commit, reload, tell the phones.
    [Fact]
    public void PhoneContentIsEditedAndCommitted()
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        File.WriteAllBytes(Path.Combine(Img, "v.mp4"), new byte[100]);
        MakeImage(Path.Combine(Img, "v.png"));
        App.Input("click Scene/SettingCanvas/SettingBtn");
        App.Input("click Scene/SettingCanvas/SettingPanel/PhoneBtn");
        Assert.Equal("Phone Update", GlobalSettingMgr.instance.captionText.text);
        Assert.True(TableApp.RunUntil(() => Tip == Synced));
        Assert.Equal(3, Row(0).childCount);
        Assert.Equal(1, Row(1).childCount);
        Assert.False(Row(0).GetChild(0).Find("MinusBtn").gameObject.activeSelf);

        Click("ImageVideoEditBtn");
        Assert.Equal(4, Row(0).childCount);
        Assert.Equal(2, Row(1).childCount);
        Assert.True(Row(0).GetChild(0).Find("MinusBtn").gameObject.activeSelf);
        MakeImage(Path.Combine(Pick, "a.png"));
        MakeImage(Path.Combine(Pick, "b.png"));
        File.WriteAllBytes(Path.Combine(Pick, "c.mp4"), new byte[200]);
        Choose(Pick + "|a.png|b.png", Row(0).GetChild(3));
        Assert.True(TableApp.RunUntil(() => Row(0).childCount == 6));
        Choose(Pick + "/c.mp4", Row(1).GetChild(1));
        TableApp.Run(0.1f);
        Assert.Equal(3, Row(1).childCount);
        EngineHost.Click(Row(1).GetChild(0).Find("MinusBtn").gameObject);
        Assert.Equal("ObjDetectAddBtn(Clone)", Row(0).GetChild(5).name);
        EngineHost.Click(Row(0).GetChild(0).Find("MinusBtn").gameObject);
        EngineHost.Click(Row(0).GetChild(2).Find("MinusBtn").gameObject);
        Assert.Equal(4, Row(0).childCount);

        Click("CommitBtn");
        Assert.Equal("{\"table\":{\"sendToId\":-999,\"message\":{\"reset\":\"\"}}}", NextReset());
        Assert.True(TableApp.RunUntil(() => Tip == Synced && Row(0).childCount == 3 && Row(1).childCount == 1), Tip);
        Assert.False(File.Exists(Path.Combine(Img, "1.jpg")));
        Assert.Equal(5, ServerFiles);
        // Files sent within one second have names of their own: the server gave none a suffix.
        Assert.DoesNotContain(Directory.GetFiles(Img), f => f.Contains("_1."));
        Assert.True(File.Exists(Path.Combine(Pick, "c.png")));
    }

    // The refusals: the other edit or commit button, editing while an upload runs, an image over
    // 5 MB (not stored), more than 20 files on the server (nothing stored).
    [Fact]
    public void HarmlessMistakesAreRefusedWithTips()
    {
        OpenPage();
        Click("ImageVideoEditBtn");
        Click("DocEditBtn");
        Assert.Equal("Please upload the resources first.", Tip);
        Click("DocCommitBtn");
        Assert.Equal("Please update the existing changes first.", Tip);
        Choose(MakeImage(Path.Combine(Pick, "big.png"), 5 * 1024 * 1024), Row(0).GetChild(3));
        Assert.True(TableApp.RunUntil(() => Row(0).childCount == 5));
        Click("CommitBtn");
        Click("ImageVideoEditBtn");
        Assert.Equal("Please wait for the upload to complete.", Tip);
        Assert.True(TableApp.RunUntil(() => OceanMainCamera._instace.noticeCanvas.GetComponentsInChildren<Notice>().Any(n => n.m_Title.text == "big.png exceeds the 5 MB limit")), Tip);
        Assert.NotNull(NextReset());
        Assert.Equal(3, ServerFiles);

        for (int i = 0; i < 18; i++) File.Copy(Path.Combine(Img, "1.jpg"), Path.Combine(Img, "x" + i + ".jpg"));
        Assert.True(TableApp.RunUntil(() => Tip == Synced));
        Click("ImageVideoEditBtn");
        Choose(MakeImage(Path.Combine(Pick, "small.png")), Row(0).GetChild(3));
        Assert.True(TableApp.RunUntil(() => Row(0).childCount == 5));
        Click("CommitBtn");
        Assert.True(TableApp.RunUntil(() => Tip == "The number of uploaded files exceeds the maximum limit."), Tip);
        TableApp.Run(1);
        Assert.Equal(21, ServerFiles);
    }

    // A file list the server does not give: a commit is refused with a tip, a reset still tells
    // the phones; the page takes edits after both.
    [Fact]
    public void AFailedFileListLeavesThePageUsable()
    {
        OpenPage();
        Click("ImageVideoEditBtn");
        EngineHost.Click(Row(0).GetChild(0).Find("MinusBtn").gameObject);
        using (Refuse("getPicList_11234568_table"))
        {
            Click("CommitBtn");
            Assert.True(TableApp.RunUntil(() => Tip == "Failed to get the file list."), Tip);
        }
        Assert.Equal(3, ServerFiles);
        using (Refuse("getPicList_11234568_table_"))
        {
            Click("ResetBtn");
            Assert.NotNull(NextReset());
            Assert.Equal("Failed to synchronize the resource list.", Tip);
        }
        Click("ImageVideoEditBtn");
        Assert.Equal(1, Row(0).childCount);
    }

    // Job 2: set default saves the table's folder as DefaultContent; reset brings it back, reloads
    // and tells the phones once. An empty default (the server answers "no file") is reset the same
    // way and unlocks the page.
    [Fact]
    public void ResetRestoresTheDefaultContent()
    {
        OpenPage(1);
        Click("SetDefaultBtn");
        Assert.Equal(4, Directory.GetFiles(Path.Combine(TableApp.WorkDir, "DefaultContent")).Length);
        File.Delete(Path.Combine(Img, "2.jpg"));
        MakeImage(Path.Combine(Img, "new.png"));
        while (TableApp.Sent.TryTake(out _)) { }
        Click("ResetBtn");
        Assert.Equal(0, Row(0).childCount);
        Assert.NotNull(NextReset());
        var names = Array.ConvertAll(Directory.GetFiles(Img), Path.GetFileName);
        Array.Sort(names);
        Assert.Equal(new[] { "1.jpg", "2.jpg", "3.png", "x0.jpg" }, names);
        Assert.Equal(4, Row(0).childCount);
        TableApp.Run(1);
        Assert.Null(NextReset(0.5f));

        foreach (var f in Directory.GetFiles(Img)) File.Delete(f);
        Click("SetDefaultBtn");
        Click("ResetBtn");
        Assert.NotNull(NextReset());
        Click("ImageVideoEditBtn");
        Assert.Equal(1, Row(0).childCount);
    }

    // Job 3: a .pptx goes through PPT2PNG into Profile/Temp, its pages are shown, and the commit
    // replaces every server file with the pages.
    [Fact]
    public void APresentationBecomesThePhoneContent()
    {
        OpenPage();
        Click("DocEditBtn");
        Assert.Equal(1, Row(2).childCount);
        Choose(PPT2PNGTests.MakeDeck(Path.Combine(Pick, "Deck.pptx"), 3, 190500, 190500), Row(2).GetChild(0));
        Assert.True(TableApp.RunUntil(() => Tip == "File loaded.", 30), Tip);
        Assert.True(File.Exists(Path.Combine(TableApp.WorkDir, "Profile/doc_temp.pptx")));
        Assert.Equal(3, Row(2).childCount);
        Click("DocCommitBtn");
        Assert.NotNull(NextReset());
        Assert.True(TableApp.RunUntil(() => Tip == Synced && Row(0).childCount == 3 && Row(2).childCount == 0), Tip);
        Assert.Equal(3, ServerFiles);
        Assert.False(File.Exists(Path.Combine(Img, "1.jpg")));
    }

    // A document the converter cannot read shows the failure and unlocks the page, and with no
    // converter its commit has nothing to do; a PDF goes through Pdf2Jpg and its first 21 pages are
    // shown in order; a reset drops them, so a later commit of a picture uploads that picture.
    [Fact]
    public void DocumentsFailPlainlyOrShowTheirFirstPages()
    {
        OpenPage();
        Click("DocEditBtn");
        File.WriteAllText(Path.Combine(Pick, "Bad.pptx"), "not a deck");
        Choose(Path.Combine(Pick, "Bad.pptx"), Row(2).GetChild(0));
        Assert.True(TableApp.RunUntil(() => Tip == "Failed to parse the file.", 30), Tip);
        Assert.True(GameObject.Find(Page + "/DocEditBtn").GetComponent<Button>().interactable);
        File.Delete(Path.Combine(TableApp.WorkDir, "PPT2PNG/PPT2PNG.exe"));
        Click("DocEditBtn");
        Choose(Path.Combine(Pick, "Bad.pptx"), Row(2).GetChild(0));
        Assert.DoesNotContain("Exception", TableApp.Logged(() => Click("DocCommitBtn")));

        Click("DocEditBtn");
        Assert.Equal(1, Row(2).childCount);
        Choose(MakePdf(Path.Combine(Pick, "Doc.pdf"), 22), Row(2).GetChild(0));
        Assert.True(TableApp.RunUntil(() => Tip == "File loaded.", 30), Tip);
        Assert.Equal(22, Directory.GetFiles(Path.Combine(TableApp.WorkDir, "Profile/Temp"), "doc_temp*.jpg").Length);
        Assert.Equal(21, Row(2).childCount);
        for (int i = 1; i < 21; i++)
            Assert.True(Row(2).GetChild(i).GetComponent<RawImage>().texture.width > Row(2).GetChild(i - 1).GetComponent<RawImage>().texture.width);

        Click("ResetBtn");
        Assert.NotNull(NextReset());
        Click("ImageVideoEditBtn");
        Choose(MakeImage(Path.Combine(Pick, "a.png")), Row(0).GetChild(3));
        Assert.True(TableApp.RunUntil(() => Row(0).childCount == 5));
        Click("CommitBtn");
        Assert.True(TableApp.RunUntil(() => Tip == Synced && Row(0).childCount == 4), Tip);
    }

    // Job 4: the global page shows the saved name and the address; a changed name is saved and
    // sent, an unchanged one is not; Quit stops the work, releases the device and the relay link.
    [Fact]
    public void GlobalPageNamesTheTableAndQuits()
    {
        const string global = "Scene/SettingCanvas/SettingPanel/GlobalSetting";
        OpenPage(open: false);
        Assert.Equal("Global", GlobalSettingMgr.instance.captionText.text);
        PlayerPrefs.SetString("pq_table_name", "Table A");
        TableApp.Run(0.1f);
        Assert.Equal("Table A", GameObject.Find(global + "/TableName").GetComponent<InputField>().text);
        // The machine's own address: the one its default route leaves from (connecting a UDP
        // socket sends nothing); loopback when it has no route out.
        string own = "127.0.0.1";
        try
        {
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Connect("198.51.100.1", 9);
                own = ((IPEndPoint)s.LocalEndPoint).Address.ToString();
            }
        }
        catch (SocketException) { }
        Assert.Equal(own, GameObject.Find(global + "/Ip").GetComponent<Text>().text);
        App.Input("type " + global + "/TableName Table A");
        App.Input("type " + global + "/TableName Table B");
        Assert.Equal("{\"tableid\":11234568,\"tablename\":\"Table B\"}", TableApp.NextSent("tableid"));
        Assert.Equal("Table B", PlayerPrefs.GetString("pq_table_name"));

        bool listed = false;
        LordeTra.Phone.HttpManager.me.GetPicList(1, "11234568", "", (ok, text, url, up) => listed = true);
        App.Input("click " + global + "/QuitBtn");
        Assert.True(EngineHost.QuitRequested);
        Assert.True(TableApp.RunUntil(() => TableApp.Relay.TableCount == 0, 2));
        Assert.Empty(LordeTra.Phone.NetManager.me.PqmlSockets);
        Assert.False(FrameStateMgr._Instance.canInitSdkTool);
        Assert.False(TableApp.RunUntil(() => listed, 1));
    }
}
