using System;
using System.IO;
using System.IO.Compression;
using LordeTra;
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

    // The Book tag on the table opens the book scene; the tag is lifted once it shows.
    static BookBtnHandle OpenBook()
    {
        TableApp.Start();
        TableApp.Run(0.5f);
        TableApp.Feed("serial PQ551234568\ntag 1 0 1 0.5 0.5 0.1 0.1\n");
        Assert.True(TableApp.RunUntil(() => GameObject.Find("Book/BookCanvas") != null));
        TableApp.Feed(NoCar);
        TableApp.Run(0.2f);
        return GameObject.Find("Book/BookCanvas").GetComponent<BookBtnHandle>();
    }

    // The book: Open toggles the panel; its buttons fill the book from pictures picked in one
    // folder and from a PPTX, copied to Profile/doc_temp.pptx and converted.
    [Fact]
    public void BookOpensPanelAndLoadsPicturesAndDocuments()
    {
        var book = OpenBook();
        var open = book.Open_Btn.GetComponent<Image>();
        App.Input("click Book/BookCanvas/OpenBtn");
        Assert.True(book.externalPanle.activeSelf);
        Assert.Equal("Close", book.btn_Tip.text);
        Assert.Same(book.openBtnSprites[1], open.sprite);
        App.Input("click Book/BookCanvas/OpenBtn");
        Assert.False(book.externalPanle.activeSelf);
        Assert.Equal("Open", book.btn_Tip.text);
        Assert.Same(book.openBtnSprites[0], open.sprite);

        App.Input("click Book/BookCanvas/OpenBtn");
        string dir = Path.Combine(TableApp.WorkDir, "DefaultContent");
        Environment.SetEnvironmentVariable("PQ_OPENFILE", dir + "|1.jpg|2.jpg|3.png");
        App.Input("click Book/BookCanvas/ExternalPanel/LoadImagesBtn");
        Assert.Equal(dir + "/1.jpg|" + dir + "/2.jpg|" + dir + "/3.png", book.builder.pagePaths);
        Assert.Equal(2, book.builder.pages.Count);
        Assert.True(book.builder.pages[1].front.width > 2);

        string deck = Path.Combine(TableApp.WorkDir, "talk.pptx");
        using (var zip = new ZipArchive(File.Create(deck), ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(zip.CreateEntry("ppt/presentation.xml").Open()))
                w.Write("<p:presentation xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"><p:sldSz cx=\"9144000\" cy=\"5143500\"/></p:presentation>");
            for (int i = 1; i <= 3; i++) zip.CreateEntry("ppt/slides/slide" + i + ".xml").Open().Close();
        }
        Environment.SetEnvironmentVariable("PQ_OPENFILE", deck);
        App.Input("click Book/BookCanvas/ExternalPanel/LoadDocBtn");
        Environment.SetEnvironmentVariable("PQ_OPENFILE", null);
        Assert.Equal(File.ReadAllBytes(deck), File.ReadAllBytes(Path.Combine(TableApp.WorkDir, "Profile/doc_temp.pptx")));
        Assert.True(TableApp.RunUntil(() => book.builder.pages.Count == 2 && book.builder.pagePaths.Contains("doc_temp"), 30));
        Assert.Equal(960, book.builder.pages[0].front.width);
        Assert.Null(book.builder.pages[1].back);
    }

    // The book's page events: forced open, background cycle and the PDF tip, until Reset drops
    // them; file items call back unless they are JPGs; one picked picture adds nothing.
    [Fact]
    public void BookPageEventsAndFileItems()
    {
        var book = OpenBook();
        var mgr = SingletonClass<MegaBookMgr>._Instance;
        mgr.OpenFileBrowser();
        mgr.OpenFileBrowser();
        Assert.True(book.externalPanle.activeSelf);
        Assert.Equal("Close", book.btn_Tip.text);
        var sprites = new Sprite[4];
        for (int i = 0; i < 4; i++) { mgr.HandleChangeBackGround(); sprites[i] = book.m_BackgroundImage.sprite; }
        Assert.Equal(new[] { book.m_bgSprites[1], book.m_bgSprites[2], book.m_bgSprites[0], book.m_bgSprites[1] }, sprites);
        Assert.False(book.pdfTextTip.enabled);
        mgr.ChangePdfVisible(true);
        Assert.True(book.pdfTextTip.enabled);
        mgr.ChangePdfVisible(false);
        Assert.False(book.pdfTextTip.enabled);
        mgr.Reset();
        mgr.ChangePdfVisible(true);
        mgr.HandleChangeBackGround();
        App.Input("click Book/BookCanvas/OpenBtn");
        mgr.OpenFileBrowser();
        Assert.False(book.pdfTextTip.enabled || book.externalPanle.activeSelf);
        Assert.Same(book.m_bgSprites[1], book.m_BackgroundImage.sprite);

        FileContentItem picked = null;
        var items = new FileContentItem[2];
        for (int i = 0; i < 2; i++)
        {
            var go = Scenes.UI("Item" + i, book.transform, typeof(Image), typeof(Button), typeof(FileContentItem));
            items[i] = go.GetComponent<FileContentItem>();
            items[i].button = go.GetComponent<Button>();
            items[i].m_SelectImage = Scenes.UI("Select", go.transform, typeof(Image)).GetComponent<Image>();
            items[i].m_SelectImage.gameObject.SetActive(false);
            items[i].curFileType = i == 0 ? FileContentItem.FileType.JPG : FileContentItem.FileType.PPT;
            items[i].callBack = item => picked = item;
        }
        TableApp.Run(0.1f);
        App.Input("click Book/BookCanvas/Item0");
        Assert.Null(picked);
        Assert.False(items[0].m_SelectImage.gameObject.activeSelf);
        App.Input("click Book/BookCanvas/Item1");
        Assert.Same(items[1], picked);
        Assert.True(items[1].m_SelectImage.gameObject.activeSelf);

        int pages = book.builder.pages.Count;
        Environment.SetEnvironmentVariable("PQ_OPENFILE", Path.Combine(TableApp.WorkDir, "DefaultContent/1.jpg"));
        book.HandleLoadImages();
        Environment.SetEnvironmentVariable("PQ_OPENFILE", null);
        Assert.Equal(pages, book.builder.pages.Count);
    }
}
