using System;
using System.IO;
using LordeTraExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BookCarTests
{
    const string Car = "serial PQ551234568\nobject 7 0 4 0.5 0.5 0.1 0.1\n", NoCar = "serial PQ551234568\n";

    static void Tap(int x, int y)
    {
        App.Input("touch down 9 " + x + " " + y);
        TableApp.Run(0.05f);
        App.Input("touch up 9 " + x + " " + y);
        TableApp.Run(0.05f);
    }

    // A car: tabs and logo slide and fade in, a tab click selects its page, a tap on the page goes
    // full screen and a tap outside returns; lifting the car counts down 2.56 s, put back it
    // stops (a tap outside then leaves full screen), and lifted again it counts down 2.56 s from then.
    [Fact]
    public void CarPanelFollowsTheCar()
    {
        TableApp.Start();
        TableApp.Run(0.5f);
        TableApp.Feed(Car);
        TableApp.Run(0.3f);
        var mgr = OceanMainCamera._instace.carTagMgr;
        const string panel = "click OceanMainCamera/CarTagCanvas/";
        var tab = mgr.tagBtns[1];
        var image = tab.GetComponent<Image>();
        GameObject full = mgr.fullScreenView, quit = mgr.quitAnimation.gameObject;
        Assert.InRange(tab.rt.anchoredPosition.x, 1, 49);
        Assert.InRange(mgr.logo.rt.anchoredPosition.x, -299, -1);
        Assert.InRange(image.canvasRenderer.GetAlpha() + mgr.logo.sr.canvasRenderer.GetAlpha(), 0.1f, 1.9f);
        TableApp.Run(1.2f);
        Assert.Equal(Vector2.zero, tab.rt.anchoredPosition + mgr.logo.rt.anchoredPosition);
        Assert.Equal(2, tab.text.canvasRenderer.GetAlpha() + mgr.logo.sr.canvasRenderer.GetAlpha() * mgr.logo.sr.color.a);
        Assert.True(mgr.pages[0].activeSelf);

        App.Input(panel + "Tab1");
        Assert.Same(tab.Press, image.sprite);
        Assert.Same(mgr.tagBtns[0].normal, mgr.tagBtns[0].GetComponent<Image>().sprite);
        Assert.False(mgr.pages[0].activeSelf || !mgr.pages[1].activeSelf);

        App.Input(panel + "Page1");
        Tap(960, 540);
        Assert.True(CarTagMgr.isfullscreen && full.activeSelf);
        Tap(100, 100);
        Assert.False(CarTagMgr.isfullscreen || full.activeSelf);

        // Lifted: during the countdown a tap outside keeps full screen. Put back: it stops.
        App.Input(panel + "Page1");
        TableApp.Feed(NoCar);
        TableApp.Run(1);
        Tap(100, 100);
        Assert.True(full.activeSelf && quit.activeSelf);
        // Lifted again before the first countdown would have ended: the full countdown anew.
        TableApp.Feed(Car);
        TableApp.Run(0.5f);
        Assert.True(mgr.hasCarEffect && mgr.gameObject.activeSelf && !quit.activeSelf);
        // Full screen is still open, and a tap outside now leaves it.
        Tap(100, 100);
        Assert.False(full.activeSelf);
        TableApp.Feed(NoCar);
        TableApp.Run(2.4f);
        Assert.True(quit.activeSelf && mgr.gameObject.activeSelf);
        TableApp.Run(0.3f);
        Assert.False(full.activeSelf || quit.activeSelf || mgr.gameObject.activeSelf || mgr.hasCarEffect);
        Assert.True(OceanMainCamera._instace.allCanvas[0].gameObject.activeSelf);
    }

    static void Pick(string selection, string button)
    {
        Environment.SetEnvironmentVariable("PQ_OPENFILE", selection);
        App.Input("click Book/BookCanvas/ExternalPanel/" + button);
        Environment.SetEnvironmentVariable("PQ_OPENFILE", null);
    }

    // The Book tag opens the book. Open toggles the panel, whose buttons fill the book from
    // pictures in one folder, from one picture and from a PPTX copied to Profile/doc_temp.pptx; the
    // pages' messages to MegaBookMgr open the panel, step the background and show or hide the PDF
    // tip.
    [Fact]
    public void BookPanelPagesAndFiles()
    {
        TableApp.Start();
        TableApp.Run(0.5f);
        TableApp.Feed("serial PQ551234568\ntag 1 0 1 0.5 0.5 0.1 0.1\n");
        Assert.True(TableApp.RunUntil(() => GameObject.Find("Book/BookCanvas") != null));
        TableApp.Feed(NoCar);
        var book = GameObject.Find("Book/BookCanvas").GetComponent<BookBtnHandle>();
        const string open = "click Book/BookCanvas/OpenBtn";
        App.Input(open);
        Assert.True(book.externalPanle.activeSelf && book.btn_Tip.text == "Close" && book.Open_Btn.image.sprite == book.openBtnSprites[1]);
        App.Input(open);
        Assert.False(book.externalPanle.activeSelf || book.btn_Tip.text != "Open" || book.Open_Btn.image.sprite != book.openBtnSprites[0]);

        App.Input(open);
        string dir = Path.Combine(TableApp.WorkDir, "DefaultContent");
        Pick(dir + "|1.jpg|2.jpg|3.png", "LoadImagesBtn");
        Assert.Equal(dir + "/1.jpg|" + dir + "/2.jpg|" + dir + "/3.png", book.builder.pagePaths);
        Pick(dir + "/2.jpg", "LoadImagesBtn");
        Assert.Equal(dir + "/2.jpg", book.builder.pagePaths);

        string deck = PPT2PNGTests.MakeDeck(Path.Combine(TableApp.WorkDir, "talk.pptx"), 3, 9144000, 5143500);
        Pick(deck, "LoadDocBtn");
        Assert.Equal(File.ReadAllBytes(deck), File.ReadAllBytes(Path.Combine(TableApp.WorkDir, "Profile/doc_temp.pptx")));
        // FileBrowser hands the builder the copy, not the picked deck: its pages bear the copy's name.
        Assert.True(TableApp.RunUntil(() => book.builder.pagePaths.Contains("doc_temp"), 30));
        Assert.StartsWith(Path.Combine(TableApp.WorkDir, "Profile/doc_pages/doc_temp001.png"), book.builder.pagePaths);

        App.Input(open);
        App.Input("send MegaBookMgr OpenFileBrowser");
        App.Input("send MegaBookMgr OpenFileBrowser");
        Assert.True(book.externalPanle.activeSelf && book.btn_Tip.text == "Close");
        var bg = new Sprite[4];
        for (int i = 0; i < 4; i++) { App.Input("send MegaBookMgr HandleChangeBackGround"); bg[i] = book.m_BackgroundImage.sprite; }
        Assert.Equal(new[] { book.m_bgSprites[1], book.m_bgSprites[2], book.m_bgSprites[0], book.m_bgSprites[1] }, bg);
        MegaBookMgr._Instance.ChangePdfVisible(true);
        Assert.True(book.pdfTextTip.enabled);
        MegaBookMgr._Instance.ChangePdfVisible(false);
        Assert.False(book.pdfTextTip.enabled);
    }
}
