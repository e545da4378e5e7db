using LordeTraExample;
using UnityEngine;
using Xunit;
using C = OceanMainCamera.CanvasType;

public class OceanTests
{
    static bool On(Component c) => c.gameObject.activeInHierarchy;

    // The first dolphin starts with its own radius and orbits at 20 degrees a second; the second
    // follows 10 s later. The sleep screen as the platform asks, and the device poll still
    // running after it; the resolution tip as the display changes.
    [Fact]
    public void OceanSceneBehaviours()
    {
        TableApp.Start();
        TableApp.Run(1);
        var dolphins = ResourceMgr._Instance.dolphins;
        Vector3 pivot = dolphins[0].parent.position, first = dolphins[0].transform.position - pivot;
        Assert.Equal(3, new Vector2(first.x, first.z).magnitude, 3);
        Assert.Equal(-5, first.y);

        var main = OceanMainCamera._instace;
        var alpha = main.m_SleepImage.canvasRenderer;
        App.Input("send OceanMainCamera SetScreenSplash false");
        TableApp.Run(0.5f);
        Assert.InRange(alpha.GetAlpha(), 0.2f, 0.8f);
        TableApp.Run(2);
        Assert.Equal(1, alpha.GetAlpha());
        App.Input("send OceanMainCamera SetScreenSplash true");
        TableApp.Run(4);
        Assert.False(On(main.m_SleepImage) || main.m_isShowSleepImage);
        TableApp.Feed("status 2\n");
        TableApp.Run(1.1f);
        Assert.True(main.cameraDeviceTextTip.transform.parent.gameObject.activeSelf);

        // 1920x1080 since the start, so the tip is up; 4K hides it.
        Assert.True(On(main.resoulutionTip));
        Screen.SetResolution(3840, 2160, true);
        TableApp.Run(0.1f);
        Assert.False(On(main.resoulutionTip) || On(main.noticeCanvas));

        // 7.7 s after the first look: 154 degrees on; the second dolphin still rests.
        Assert.True(Vector3.Distance(Quaternion.AngleAxis(-154, Vector3.up) * first, dolphins[0].transform.position - pivot) < 0.1f);
        Assert.False(dolphins[1]._move);
        TableApp.Run(2);
        Vector3 d = dolphins[1].transform.position - pivot;
        Assert.True(dolphins[1]._move && d.z != 0);
        Assert.Equal(2, new Vector2(d.x, d.z).magnitude, 3);
    }

    // The hockey button shows the game, which keeps the resolution tip away and pauses reading the
    // table. Its exit tip shows once a time and is counted; No hides the tip, Yes the game too,
    // and the table is read again. Canvases come back in the order opened.
    [Fact]
    public void HockeyTipCanvasesAndToasts()
    {
        TableApp.Start(width: 3840, height: 2160);
        TableApp.Run(0.1f);
        var main = OceanMainCamera._instace;
        var game = ResourceMgr._Instance.hockeyGame;
        App.Input("click Scene/OceanCanvas/HockeyBtn");
        Screen.SetResolution(1920, 1080, true);
        TableApp.Frame("object 7 0 0 0.25 0.1 0.05 0.05\n", 4);
        Assert.False(On(main.resoulutionTip) || PQNormalEffectMgr._Instance.HasEffectId(7));
        var tip = game.GetComponentInChildren<ExitHockeyGameBtn>().tip;
        int asked = ExitHockeyGameBtn.showExitNum;
        const string exit = "click Scene/OceanCanvas/HockeyGame/ExitHockeyBtn";
        Assert.False(On(tip));
        App.Input(exit);
        App.Input(exit);
        Assert.True(On(tip));
        Assert.Equal(asked + 1, ExitHockeyGameBtn.showExitNum);
        App.Input(exit + "/Tip/No");
        Assert.False(On(tip));
        Assert.True(ResourceMgr._Instance.IsHockeyShow);
        App.Input(exit);
        App.Input(exit + "/Tip/Yes");
        Assert.False(tip.gameObject.activeSelf || ResourceMgr._Instance.IsHockeyShow);
        Assert.Equal(asked + 2, ExitHockeyGameBtn.showExitNum);
        TableApp.Run(2.8f);
        Assert.False(On(main.resoulutionTip));
        Assert.True(PQNormalEffectMgr._Instance.HasEffectId(7));
        TableApp.Frame("", 0.4f);
        Assert.True(On(main.resoulutionTip));

        System.Func<string> shown = () => string.Concat(System.Array.ConvertAll(main.allCanvas, t => On(t) ? "1" : "0"));
        foreach (var c in new[] { C.CarTagCanvas, C.EffectCanvas, C.CarTagCanvas }) main.PushCanves(c);
        main.PopCanvas(C.CarTagCanvas);
        Assert.Equal("001", shown());
        main.PopCanvas(C.EffectCanvas);
        Assert.Equal("100", shown());
        main.PopCanvas(C.BottonItemCanvas);
        Assert.Equal("100", shown());

        // A toast's long text grows its panel; toasts go after 2 s.
        var list = AlertManager._Instance.rectTransforms;
        foreach (var text in new[] { new string('a', 200), "short" })
            AlertManager._Instance.CreateOneAlert(new AlertManager.NoticeInfo(AlertManager.AlertType.Weak, "T", text, null));
        var content = list[0].GetComponent<Notice>().m_Content.rectTransform;
        Assert.Equal(new[] { 92f, 80f, 42f, -21f }, new[] { list[0].sizeDelta.y, list[1].sizeDelta.y, content.sizeDelta.y, content.anchoredPosition.y });
        TableApp.Run(2.1f);
        Assert.Empty(list);
        Assert.Null(OceanMainCamera._instace.noticeCanvas.GetComponentInChildren<Notice>(true));
    }
}
