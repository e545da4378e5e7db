using LordeTraExample;
using UnityEngine;
using Xunit;
using C = OceanMainCamera.CanvasType;

public class OceanTests
{
    static bool On(Component c) => c.gameObject.activeInHierarchy;

    // The sleep screen as the device asks, the resolution tip as the display changes, dolphins.
    [Fact]
    public void OceanSceneBehaviours()
    {
        TableApp.Start();
        TableApp.Run(1);
        var main = OceanMainCamera._instace;
        var alpha = main.m_SleepImage.canvasRenderer;
        System.Action<string> splash = v => main.gameObject.SendMessage("SetScreenSplash", v, SendMessageOptions.RequireReceiver);
        splash("false");
        TableApp.Run(0.5f);
        Assert.InRange(alpha.GetAlpha(), 0.2f, 0.8f);
        TableApp.Run(2);
        Assert.Equal(1, alpha.GetAlpha());
        splash("true");
        TableApp.Run(4);
        Assert.False(On(main.m_SleepImage) || main.m_isShowSleepImage);

        // 1920x1080 since the start, so the tip is up; 4K hides it.
        Assert.True(On(main.resoulutionTip));
        Screen.SetResolution(3840, 2160, true);
        TableApp.Run(0.1f);
        Assert.False(On(main.resoulutionTip) || On(main.noticeCanvas));
        Screen.SetResolution(1920, 1080, true);
        var dolphins = ResourceMgr._Instance.dolphins;
        Vector3 pivot = dolphins[0].parent.position;
        dolphins[0].StartMove(3, DolphinController.MoveType.MoveWithUser);
        TableApp.Run(4.5f);
        Vector3 d = dolphins[0].transform.position - pivot;
        Assert.Equal(new Vector3(0, -5, 3).ToString(), d.ToString());
        Assert.False(dolphins[1]._move);
        TableApp.Run(6);
        d = dolphins[1].transform.position - pivot;
        Assert.True(dolphins[1]._move);
        Assert.Equal(2, new Vector2(d.x, d.z).magnitude, 3);

        // A spinner, a painter and a fire object as a scene holds them; the view's random points.
        var spin = new GameObject("Spinner").AddComponent<LordeTra.PQRotate>();
        spin.speed = 90;
        var writer = new GameObject("Board", typeof(SpriteRenderer)).AddComponent<PQWriter>();
        writer.width = 64;
        writer.height = 32;
        var fire = new GameObject("Fire").AddComponent<FireObject>();
        TableApp.Run(1);
        Assert.Equal(90, spin.transform.localEulerAngles.z, 0);

        var tex = (Texture2D)writer.GetComponent<Renderer>().sharedMaterial.mainTexture;
        EngineHost.SetMouse(new Vector3(10, 20, 0), true);
        TableApp.Run(0.05f);
        EngineHost.SetMouse(new Vector3(11, 20, 0), false);
        TableApp.Run(0.05f);
        Assert.Equal("RGBA(0.502, 0.000, 0.502, 1.000)", tex.GetPixel(10, 20).ToString());
        Assert.Equal(Color.white, tex.GetPixel(11, 20));

        // The fire object is at the screen centre (960, 540), radius 30 px.
        foreach (var x in new[] { 1000, 970, 955 }) App.Input("touch down " + x + " " + x + " 540");
        TableApp.Run(0.05f);
        var hit = (Vector3)typeof(FireObject).GetField("mouseWorldPos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(fire);
        Assert.Equal(new Vector3(100f / 1080, 0, 90).ToString(), hit.ToString());

        Camera.main.transform.position = new Vector3(0, 50, 0);
        for (int i = 0; i < 50; i++)
        {
            Vector3 p = CameraViewManager._Instance.GetRandomPosInView(7), s = CameraViewManager._Instance.GetRangdomValueInView();
            Assert.True(Mathf.Abs(p.x) <= 48.25f && Mathf.Abs(p.z) <= 27.25f && p.y == 7 && s.x >= 0 && s.x < 1920 && s.y >= 0 && s.y < 1080);
        }
    }

    // The hockey game keeps the resolution tip away. Its exit tip shows once a time and is
    // counted; No hides the tip, Yes the game too. Canvases come back in the order opened.
    [Fact]
    public void HockeyTipCanvasesAndToasts()
    {
        TableApp.Start(width: 3840, height: 2160);
        TableApp.Run(0.1f);
        var main = OceanMainCamera._instace;
        var game = ResourceMgr._Instance.hockeyGame;
        game.SetActive(true);
        Screen.SetResolution(1920, 1080, true);
        TableApp.Run(4);
        Assert.False(On(main.resoulutionTip));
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
        TableApp.Run(0.4f);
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
