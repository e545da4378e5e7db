using LordeTraExample;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OceanTests
{
    static float Alpha(OceanMainCamera main) => main.m_SleepImage.canvasRenderer.GetAlpha();

    // The ocean scene: the sleep screen, the resolution tip and a dolphin, as the device and the
    // display drive them.
    [Fact]
    public void SleepScreenResolutionTipAndDolphins()
    {
        TableApp.Start();
        TableApp.Run(1);
        var main = OceanMainCamera._instace;
        var cam = GameObject.Find("OceanMainCamera");
        cam.SendMessage("SetScreenSplash", "false", SendMessageOptions.RequireReceiver);
        Assert.True(main.m_SleepImageObj.activeSelf);
        TableApp.Run(0.5f);
        Assert.InRange(Alpha(main), 0.2f, 0.8f);
        TableApp.Run(2);
        Assert.Equal(1, Alpha(main));
        cam.SendMessage("SetScreenSplash", "true", SendMessageOptions.RequireReceiver);
        TableApp.Run(1.5f);
        Assert.True(main.m_SleepImageObj.activeSelf);
        TableApp.Run(2.5f);
        Assert.False(main.m_SleepImageObj.activeSelf);
        Assert.False(main.m_isShowSleepImage);

        // 1920x1080 since the start: the tip is up after 3 s; at 4K it goes, and comes back 3 s
        // after leaving 4K.
        Assert.True(main.resoulutionTip.gameObject.activeInHierarchy);
        Screen.SetResolution(3840, 2160, true);
        TableApp.Run(0.1f);
        Assert.False(main.resoulutionTip.gameObject.activeSelf);
        Assert.False(main.noticeCanvas.gameObject.activeSelf);
        Screen.SetResolution(1920, 1080, true);
        TableApp.Run(2.5f);
        Assert.False(main.resoulutionTip.gameObject.activeSelf);
        TableApp.Run(1);
        Assert.True(main.resoulutionTip.gameObject.activeInHierarchy);

        var dolphins = ResourceMgr._Instance.dolphins;
        Vector3 pivot = dolphins[0].parent.position;
        dolphins[0].StartMove(3, DolphinController.MoveType.MoveWithUser);
        TableApp.Run(4.5f);
        Vector3 d = dolphins[0].transform.position - pivot;
        Assert.Equal(3, new Vector2(d.x, d.z).magnitude, 2);
        Assert.Equal(-5, d.y, 3);
        Assert.Equal(3, d.z, 1);
        Assert.False(dolphins[1]._move);
        TableApp.Run(6);
        Assert.True(dolphins[1]._move);
        d = dolphins[1].transform.position - pivot;
        Assert.Equal(2, new Vector2(d.x, d.z).magnitude, 2);
    }

    // Hockey keeps the tip away; the canvases come back in the order they were opened.
    [Fact]
    public void TipWaitsForHockeyAndCanvasesKeepTheirOrder()
    {
        TableApp.Start(width: 3840, height: 2160);
        TableApp.Run(0.1f);
        ResourceMgr._Instance.hockeyGame.SetActive(true);
        Screen.SetResolution(1920, 1080, true);
        TableApp.Run(4);
        var main = OceanMainCamera._instace;
        Assert.False(main.resoulutionTip.gameObject.activeSelf);
        ResourceMgr._Instance.HideHockey();
        TableApp.Run(3.2f);
        Assert.True(main.resoulutionTip.gameObject.activeInHierarchy);

        var c = main.allCanvas;
        System.Func<bool[]> shown = () => System.Array.ConvertAll(c, t => t.gameObject.activeSelf);
        main.PushCanves(OceanMainCamera.CanvasType.CarTagCanvas);
        main.PushCanves(OceanMainCamera.CanvasType.EffectCanvas);
        Assert.Equal(new[] { false, false, true }, shown());
        main.PushCanves(OceanMainCamera.CanvasType.CarTagCanvas);
        main.PopCanvas(OceanMainCamera.CanvasType.CarTagCanvas);
        Assert.Equal(new[] { false, false, true }, shown());
        main.PopCanvas(OceanMainCamera.CanvasType.EffectCanvas);
        Assert.Equal(new[] { true, false, false }, shown());
        main.PopCanvas(OceanMainCamera.CanvasType.BottonItemCanvas);
        Assert.Equal(new[] { true, false, false }, shown());
        main.PushCanves(OceanMainCamera.CanvasType.EffectCanvas);
        main.PushCanves(OceanMainCamera.CanvasType.CarTagCanvas);
        main.PopCanvas(OceanMainCamera.CanvasType.EffectCanvas);
        main.PopCanvas(OceanMainCamera.CanvasType.CarTagCanvas);
        Assert.Equal(new[] { true, false, false }, shown());

        int steps = 0;
        main.ExtCoroutine(() => Count(() => steps++));
        TableApp.Run(0.2f);
        Assert.Equal(3, steps);
    }

    static System.Collections.IEnumerator Count(System.Action step)
    {
        for (int i = 0; i < 3; i++) { step(); yield return null; }
    }

    // The spinner, the painter, the fire object and the view helper on a running scene.
    [Fact]
    public void SpinnerPainterFireObjectAndView()
    {
        TableApp.Start();
        TableApp.Run(0.1f);
        var spin = new GameObject("Spinner").AddComponent<LordeTra.PQRotate>();
        spin.speed = 90;
        var board = new GameObject("Board", typeof(SpriteRenderer), typeof(PQWriter));
        var writer = board.GetComponent<PQWriter>();
        writer.width = 64;
        writer.height = 32;
        var fire = new GameObject("Fire").AddComponent<FireObject>();
        fire.transform.position = new Vector3(0, 0, 0);
        TableApp.Run(1);
        Assert.Equal(90, spin.transform.localEulerAngles.z, 0);

        var tex = (Texture2D)board.GetComponent<Renderer>().sharedMaterial.mainTexture;
        Assert.Equal(Color.white, tex.GetPixel(10, 20));
        EngineHost.SetMouse(new Vector3(10, 20, 0), true);
        TableApp.Run(0.05f);
        EngineHost.SetMouse(new Vector3(11, 20, 0), false);
        TableApp.Run(0.05f);
        Assert.Equal(0.5f, tex.GetPixel(10, 20).r, 2);
        Assert.Equal(0, tex.GetPixel(10, 20).g);
        Assert.Equal(Color.white, tex.GetPixel(11, 20));

        // The fire object sits at the screen centre (960, 540); radius 30 px.
        LordeTraExample.App.Input("touch down 1 1000 540");
        LordeTraExample.App.Input("touch down 2 970 540");
        LordeTraExample.App.Input("touch down 3 955 540");
        TableApp.Run(0.05f);
        var hit = (Vector3)typeof(FireObject).GetField("mouseWorldPos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(fire);
        Assert.Equal(10 * 10f / 1080, hit.x, 3);
        Assert.Equal(90, hit.z, 3);

        Camera.main.transform.position = new Vector3(0, 50, 0);
        for (int i = 0; i < 50; i++)
        {
            Vector3 p = CameraViewManager._Instance.GetRandomPosInView(7);
            Assert.True(Mathf.Abs(p.x) <= 48.25f && Mathf.Abs(p.z) <= 27.25f && p.y == 7, p.ToString());
            Vector2 s = CameraViewManager._Instance.GetRangdomValueInView();
            Assert.True(s.x >= 0 && s.x < 1920 && s.y >= 0 && s.y < 1080, s.ToString());
        }
    }

    // The Ocean tag in the ocean scene: a toast says so and goes away after 2 s; a long text grows
    // its panel and the next toast stacks below it.
    [Fact]
    public void ToastsShowGrowStackAndGo()
    {
        TableApp.Start();
        TableApp.Run(0.5f);
        TableApp.Feed("serial PQ551234568\ntag 1 0 0 0.5 0.5 0.1 0.1\n");
        TableApp.Run(0.2f);
        var canvas = OceanMainCamera._instace.noticeCanvas;
        var toast = canvas.GetComponentInChildren<Notice>();
        Assert.Equal("Already in the Home Screen scene.", toast.m_Title.text);
        Assert.Equal(80, toast.m_RectTransform.sizeDelta.y);
        var list = AlertManager._Instance.rectTransforms;
        Assert.Single(list);
        TableApp.Run(2);
        Assert.True(toast == null);
        Assert.Empty(list);

        AlertManager._Instance.CreateOneAlert(new AlertManager.NoticeInfo(AlertManager.AlertType.Weak, "T", new string('a', 200), null));
        AlertManager._Instance.CreateOneAlert(new AlertManager.NoticeInfo(AlertManager.AlertType.Weak, "T", "short", null));
        var long1 = list[0].GetComponent<Notice>();
        Assert.Equal(92, list[0].sizeDelta.y);
        Assert.Equal(42, long1.m_Content.rectTransform.sizeDelta.y);
        Assert.Equal(-21, long1.m_Content.rectTransform.anchoredPosition.y);
        Assert.Equal(80, list[1].sizeDelta.y);
        Assert.Equal(-92, list[1].anchoredPosition.y);
        TableApp.Run(2.1f);
        Assert.Empty(list);
        Assert.Empty(canvas.GetComponentsInChildren<Notice>(true));
    }

    // The hockey exit button: its tip shows once a time and is counted; No hides only the tip, Yes
    // the game too.
    [Fact]
    public void HockeyExitAsksFirst()
    {
        TableApp.Start();
        TableApp.Run(0.1f);
        var game = ResourceMgr._Instance.hockeyGame;
        game.SetActive(true);
        TableApp.Run(0.1f);
        var tip = game.GetComponentInChildren<ExitHockeyGameBtn>().tip.gameObject;
        Assert.False(tip.activeSelf);
        int shown = ExitHockeyGameBtn.showExitNum;
        App.Input("click Scene/OceanCanvas/HockeyGame/ExitHockeyBtn");
        App.Input("click Scene/OceanCanvas/HockeyGame/ExitHockeyBtn");
        Assert.True(tip.activeSelf);
        Assert.Equal(shown + 1, ExitHockeyGameBtn.showExitNum);
        App.Input("click Scene/OceanCanvas/HockeyGame/ExitHockeyBtn/Tip/No");
        Assert.False(tip.activeSelf);
        Assert.True(ResourceMgr._Instance.IsHockeyShow);
        App.Input("click Scene/OceanCanvas/HockeyGame/ExitHockeyBtn");
        Assert.Equal(shown + 2, ExitHockeyGameBtn.showExitNum);
        App.Input("click Scene/OceanCanvas/HockeyGame/ExitHockeyBtn/Tip/Yes");
        Assert.False(tip.activeSelf || game.activeSelf || ResourceMgr._Instance.IsHockeyShow);
    }
}
