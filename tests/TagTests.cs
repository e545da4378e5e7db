using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LordeTraExample;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TableApp;

// Tags on the table: rings, scene switching, toasts, notices and app launches.
public class TagTests
{

    static DontDestroyedWhenLoadScene Root => Object.FindObjectOfType<DontDestroyedWhenLoadScene>();

    static TagObject Ring(DeskTagMgr.TagType type)
    {
        return Root.m_tagResParentTrans.GetComponentsInChildren<TagObject>().FirstOrDefault(r => r.m_tagType == type);
    }

    // A Book tag puts its ring where it lies and opens the book through TempScene; the ring follows
    // the tag and goes with it; after a finger on the book, the book's Back button returns to the
    // ocean, whose settings open on the Global page and keep fingers from steering the ships.
    [Fact]
    public void BookTagOpensTheBookAndItsRingFollowsTheTag()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.5f);
        TableApp.Feed(TableApp.Head + "tag 1 0 1 0.5 0.25 0.05 0.05\n");
        var scenes = new List<string>();
        for (int i = 0; i < 10; i++)
        {
            App.Frame(1f / 30);
            scenes.Add(SceneManager.GetActiveScene().name);
        }
        Assert.Equal(new[] { "LordeTraProject", "TempScene", "Book" }, scenes.Distinct().ToArray());
        Assert.Equal(new Vector2(960, 810), Ring(DeskTagMgr.TagType.BookTag).m_ringParentTrans.anchoredPosition);
        Frame("tag 1 0 1 0.2 0.5 0.05 0.05\n", 0.5f);
        Assert.Equal(new Vector2(384, 540), Ring(DeskTagMgr.TagType.BookTag).m_ringParentTrans.anchoredPosition);
        Frame("", 0.5f);
        Assert.Null(Ring(DeskTagMgr.TagType.BookTag));
        Assert.False(DeskTagMgr._Instance.HasTag);
        App.Input("touch down 4 960 540");
        TableApp.Run(0.1f);
        App.Input("touch up 4 960 540");
        App.Input("click Book/BookCanvas/BackBtn");
        TableApp.Run(0.5f);
        Assert.Equal("LordeTraProject", SceneManager.GetActiveScene().name);
        App.Input("click Scene/SettingCanvas/SettingBtn");
        Assert.Equal("Global", GameObject.Find("Scene/SettingCanvas/SettingPanel/Caption").GetComponent<UnityEngine.UI.Text>().text);
        App.Input("touch down 5 1800 100");
        TableApp.Run(0.2f);
        Assert.NotNull(ResourceMgr._Instance.ships[0].GetComponent<iTween>());
    }

    // The tag of the scene shown gives a localised toast; its ring shows one item per flow-image
    // folder; a tag of no known type, or any tag while the car panel shows, is ignored.
    [Fact]
    public void TagRulesToastRingsAndIgnoredTags()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.5f);
        Frame("tag 2 0 0 0.75 0.5 0.05 0.05\n", 0.5f);
        Assert.Equal("LordeTraProject", SceneManager.GetActiveScene().name);
        var toast = OceanMainCamera._instace.noticeCanvas.GetComponentsInChildren<Notice>().Single();
        Assert.Equal("Already in the Home Screen scene.", toast.m_Title.text);
        var ring = Ring(DeskTagMgr.TagType.OceanTag).m_ringParentTrans;
        Assert.Equal(0, ring.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        for (int i = 0; i < 3; i++) Directory.CreateDirectory(Path.Combine(TableApp.WorkDir, "LordeTraExt/FlowImage/set" + i));
        App.Input("send DeskTagMgr UpdateRingNum");
        Assert.Equal(new[] { true, true, true, false }, ring.Cast<Transform>().Select(t => t.gameObject.activeSelf).ToArray());
        TableApp.Run(2.5f);
        Assert.Empty(OceanMainCamera._instace.noticeCanvas.GetComponentsInChildren<Notice>());

        Frame("tag 3 0 -1 0.5 0.5 0.05 0.05\n", 0.5f);
        const string car = "object 5 0 4 0.5 0.5 0.05 0.05\n";
        Frame(car, 0.5f);
        Frame(car + "tag 1 0 1 0.5 0.25 0.05 0.05\n", 0.5f);
        Assert.Equal("LordeTraProject", SceneManager.GetActiveScene().name);
        Assert.False(DeskTagMgr._Instance.HasTag);
        Assert.Equal(0, Root.m_tagResParentTrans.childCount);
    }

    // An app button of the bottom bar launches its app at once without tags; with tags it waits
    // until every tag is lifted, with a notice on each ring, and the notice's Cancel drops the wait.
    [Fact]
    public void AppLaunchWaitsUntilTheTagsAreLifted()
    {
        string app = Path.Combine(TableApp.WorkDir, "app.sh"), log = Path.Combine(TableApp.WorkDir, "launched");
        Scenes.Apps.Add(app);
        try
        {
            TableApp.Start(relay: false);
            TableApp.Run(0.5f);
        }
        finally { Scenes.Apps.Clear(); }
        File.WriteAllText(app, "#!/bin/sh\necho x >> '" + log + "'\n");
        Process.Start("chmod", "+x " + app).WaitForExit();
        System.Func<int> launches = () => File.Exists(log) ? File.ReadAllLines(log).Length : 0;
        const string launch = "click OceanMainCamera/BottonItemCanvas/App0";
        App.Input(launch);
        Assert.True(TableApp.RunUntil(() => launches() == 1));

        const string ocean = "tag 2 0 0 0.75 0.5 0.05 0.05\n";
        Frame(ocean + "tag 1 0 1 0.5 0.25 0.05 0.05\n", 0.5f);
        App.Input(launch);
        var notices = Root.m_tagNoticeTrans.GetComponentsInChildren<TagNotice>();
        Assert.Equal(new[] { new Vector2(1440, 540), new Vector2(960, 810) },
            notices.Select(n => n.m_RectTransform.anchoredPosition).OrderByDescending(p => p.x).ToArray());
        Assert.Equal("Please remove the 2 tag(s) from the table.", Root.m_noticeText.text);
        Frame(ocean, 0.5f);
        Assert.Equal("Please remove the 1 tag(s) from the table.", Root.m_noticeText.text);
        Assert.Single(Root.m_tagNoticeTrans.GetComponentsInChildren<TagNotice>());
        Frame("", 0.5f);
        Assert.False(Root.m_tagNoticeTrans.gameObject.activeSelf);
        Assert.True(TableApp.RunUntil(() => launches() == 2));

        Frame(ocean, 0.5f);
        App.Input(launch);
        App.Input("click DontDestroyedWhenLoadScene/TagNotice/CancelBtn");
        TableApp.Run(0.1f);
        Assert.False(Root.m_tagNoticeTrans.gameObject.activeSelf);
        Assert.Empty(Root.m_tagNoticeTrans.GetComponentsInChildren<TagNotice>());
        Frame("", 0.5f);
        System.Threading.Thread.Sleep(300);
        Assert.Equal(2, launches());
    }
}
