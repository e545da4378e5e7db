using LordeTraExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BookCarTests
{
    const string Car = "serial PQ551234568\nobject 7 0 4 0.5 0.5 0.1 0.1\n";
    const string NoCar = "serial PQ551234568\n";

    static void Tap(float x, float y)
    {
        App.Input("touch down 9 " + x + " " + y);
        TableApp.Run(0.05f);
        App.Input("touch up 9 " + x + " " + y);
        TableApp.Run(0.05f);
    }

    // A car on the table: the tabs and the logo come in, a tab click selects its page, a tap on the
    // page goes full screen and a tap outside comes back; lifting the car counts down and closes.
    [Fact]
    public void CarPanelFollowsTheCar()
    {
        TableApp.Start();
        TableApp.Run(0.5f);
        TableApp.Feed(Car);
        TableApp.Run(0.3f);
        var mgr = OceanMainCamera._instace.carTagMgr;
        Assert.True(mgr.gameObject.activeInHierarchy);
        var tab = mgr.tagBtns[1];
        Assert.InRange(tab.rt.anchoredPosition.x, 1, 49);
        Assert.InRange(tab.GetComponent<Image>().canvasRenderer.GetAlpha(), 0.05f, 0.95f);
        Assert.InRange(mgr.logo.rt.anchoredPosition.x, -299, -1);
        Assert.InRange(mgr.logo.sr.canvasRenderer.GetAlpha(), 0.05f, 0.95f);
        TableApp.Run(1.2f);
        Assert.Equal(0, tab.rt.anchoredPosition.x);
        Assert.Equal(1, tab.text.canvasRenderer.GetAlpha());
        Assert.Equal(Vector2.zero, mgr.logo.rt.anchoredPosition);
        Assert.Equal(1, mgr.logo.sr.canvasRenderer.GetAlpha() * mgr.logo.sr.color.a);
        Assert.True(mgr.pages[0].activeSelf);

        App.Input("click OceanMainCamera/CarTagCanvas/Tab1");
        Assert.Same(tab.Press, tab.GetComponent<Image>().sprite);
        Assert.Same(mgr.tagBtns[0].normal, mgr.tagBtns[0].GetComponent<Image>().sprite);
        Assert.Same(tab, mgr.carTagSelectBtn);
        Assert.False(mgr.pages[0].activeSelf);
        Assert.True(mgr.pages[1].activeSelf);

        App.Input("click OceanMainCamera/CarTagCanvas/Page1");
        Assert.True(CarTagMgr.isfullscreen && mgr.fullScreenView.activeSelf);
        Tap(960, 540);
        Assert.True(mgr.fullScreenView.activeSelf);
        Tap(100, 100);
        Assert.False(CarTagMgr.isfullscreen || mgr.fullScreenView.activeSelf);

        TableApp.Feed(NoCar);
        TableApp.Run(2.4f);
        Assert.True(mgr.quitAnimation.gameObject.activeSelf);
        Assert.True(mgr.gameObject.activeSelf);
        TableApp.Run(0.3f);
        Assert.False(mgr.quitAnimation.gameObject.activeSelf);
        Assert.False(mgr.gameObject.activeSelf || mgr.hasCarEffect);
        Assert.True(OceanMainCamera._instace.allCanvas[0].gameObject.activeSelf);
    }

    // Putting the car back during the countdown stops it; during the countdown a tap outside keeps
    // full screen, and the countdown's end closes it.
    [Fact]
    public void CountdownStopsWhenTheCarReturns()
    {
        TableApp.Start();
        TableApp.Run(0.5f);
        TableApp.Feed(Car);
        TableApp.Run(0.5f);
        var mgr = OceanMainCamera._instace.carTagMgr;
        TableApp.Feed(NoCar);
        TableApp.Run(1);
        TableApp.Feed(Car);
        TableApp.Run(0.1f);
        Assert.False(mgr.quitAnimation.gameObject.activeSelf);
        TableApp.Run(3);
        Assert.True(mgr.hasCarEffect && mgr.gameObject.activeSelf);

        App.Input("click OceanMainCamera/CarTagCanvas/Page0");
        TableApp.Feed(NoCar);
        TableApp.Run(0.5f);
        Tap(100, 100);
        Assert.True(mgr.fullScreenView.activeSelf);
        TableApp.Run(2.2f);
        Assert.False(mgr.fullScreenView.activeSelf || mgr.gameObject.activeSelf);
    }
}
