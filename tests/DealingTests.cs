using System;
using System.IO;
using System.Linq;
using LordeTra.Phone;
using LordeTraExample;
using StubServers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PhoneTests;

// Dealing pictures from a phone, the remote relay and the screenshot.
public class DealingTests
{
    /// <summary>
    /// offset is fixed at 0.5, and x_dir and y_dir go into the JSON as strings.
    /// </summary>
    static string Fapai(int id, string x, string y, bool video = false)
    {
        return "{\"fapai\":{\"offset\":\"0.5\",\"x_dir\":\"" + x + "\",\"y_dir\":\"" + y + "\",\"id\":" + id + ",\"isVideo\":" + (video ? "true" : "false") + "}}";
    }

    /// <summary>
    /// First throws if no picture of that name is in the phone's list.
    /// </summary>
    static int Id(PhoneStateValue s, string name) => s.picDics.First(p => p.Value.name == name).Key;

    static Transform Cards => Boot.me.paiRoot;

    /// <summary>
    /// Allows 0.05 px of distance either way, for positions that come from float arithmetic.
    /// </summary>
    static void Near(Vector2 expected, Vector2 actual) => Assert.True((expected - actual).magnitude < 0.05f, expected + " != " + actual);

    [Fact]
    public void DealtCardFliesOutShowsItsPictureAndMirrorsGeometry()
    {
        TableApp.Start();
        var s = Bind(5, 7, "A1");
        int one = Id(s, "1.jpg"), two = Id(s, "2.jpg");
        // A deal with x_dir 1 sends the card out to the right, and it comes to rest at y -90.
        TableApp.Relay.Send(7, Fapai(one, "1", "0"));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 1));
        var card = (RectTransform)Cards.GetChild(0);
        Assert.Equal("Pai(Clone)", card.name);
        // Dealing also sends phone 7 an imagesyn message with the card's size for that picture.
        Assert.StartsWith("{\"table\":{\"sendToId\":7,\"message\":{\"imagesyn\":{\"width\":\"2.500\",\"height\":\"4.000\",",
            TableApp.NextSent("\"imageid\":" + one));
        Assert.True(card.anchoredPosition.x > 200);
        Assert.Equal(-90, card.anchoredPosition.y, 3);
        // The card shows the picture's texture, 16 px wide.
        Assert.Equal(16, card.GetComponent<RawImage>().texture.width);

        TableApp.Relay.Send(7, "{\"fapai_horizontalMove\":{\"horizontalMove\":\"0.5\",\"offset\":\"0.5\",\"id\":" + two + ",\"isVideo\":false}}");
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 2));
        TableApp.Run(0.1f);
        // The streamed card comes to rest at 112.15, -112.15.
        Near(new Vector2(112.15f, -112.15f), ((RectTransform)Cards.GetChild(1)).anchoredPosition);
        // fapai_end takes off the streamed card and keeps the dealt one.
        TableApp.Relay.Send(7, "{\"fapai_end\":\"\"}");
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 1));

        // The card's offset after the move is taken from the panel's new place.
        TableApp.Feed(Phones((5, 0.6f, 0.5f)));
        // Moving the phone to x 0.6 sends the card's offset from it: the card's x plus 960 gives
        // its screen x, 1152 = 0.6 × 1920 is the phone's, and the difference divided by TableDPI
        // is written with three decimals.
        Assert.NotNull(TableApp.NextSent("\"offset_x\":\"" + ((card.anchoredPosition.x + 960 - 1152) / PhoneStateValue.TableDPI).ToString("f3")));
        TableApp.Run(0.1f);
        TableApp.Relay.Send(7, "{\"P2T_SynImage\":{\"imageid\":" + one + ",\"width\":3,\"height\":2,\"offset_x\":1,\"offset_y\":1}}");
        Assert.True(TableApp.RunUntil(() => card.sizeDelta.x > 240));
        // A size of 3 by 2 units becomes 240.33 by 160.22 px, 80.11 px a unit; offset 1, 1 puts
        // the card 80.11 px right of the phone's 192 (1152 − 960) and 80.11 px down.
        Near(new Vector2(240.33f, 160.22f), card.sizeDelta);
        Near(new Vector2(192 + 80.11f, -80.11f), card.anchoredPosition);

        TableApp.Feed(Phones());
        TableApp.Run(0.5f);
        // Lifting the phone closes its panel but leaves the card on the table.
        Assert.False(Boot.me.phoneManager.gameObject.activeSelf);
        Assert.Equal(1, Cards.childCount);
    }

    // reset and msg remove the phone's cards; a video deals PaiWithVideo and plays it until the phone
    // is lifted; a picture already on the table is not streamed twice; cards of another phone's
    // IMEI are cleared and their phone told to reset.
    [Fact]
    public void CardsAreRemovedByResetMsgAndAnotherPhone()
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        string dir = Path.Combine(TableApp.WorkDir, "nginx/html/img/11234568/");
        File.WriteAllBytes(dir + "clip.mp4", new byte[16]);
        // clip.png gives the video card its cover picture, copied from an existing one.
        File.Copy(dir + "3.png", dir + "clip.png");
        var s = Bind(5, 7, "A1");
        int one = Id(s, "1.jpg"), clip = Id(s, "clip.png");
        TableApp.Relay.Send(7, Fapai(one, "1", "0"));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 1));
        // A reset carrying the phone's IMEI takes its card off.
        TableApp.Relay.Send(7, "{\"reset\":\"A1\"}");
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 0));
        TableApp.Relay.Send(7, Fapai(one, "0", "1"));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 1));
        // A msg also takes the phone's cards off.
        TableApp.Relay.Send(7, "{\"msg\":\"bye\"}");
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 0));

        // A deal and a stream of the same picture make one card, and the video deal adds a second.
        TableApp.Relay.Send(7, Fapai(one, "0", "-1"));
        TableApp.Relay.Send(7, "{\"fapai_horizontalMove\":{\"horizontalMove\":\"0.1\",\"offset\":\"0.5\",\"id\":" + one + ",\"isVideo\":false}}");
        TableApp.Relay.Send(7, Fapai(clip, "-1", "0", true));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 2));
        TableApp.Run(1);
        Assert.Equal(2, Cards.childCount);
        var video = Cards.GetChild(1);
        Assert.Equal("PaiWithVideo(Clone)", video.name);
        var cover = video.GetChild(0).gameObject;
        // While the video plays, its cover, the first child, is hidden; when the phone is lifted
        // the cover shows again and both cards stay.
        Assert.False(cover.activeSelf);
        Assert.Equal(16, cover.GetComponent<RawImage>().texture.width);
        TableApp.Feed(Phones());
        TableApp.Run(0.5f);
        Assert.True(cover.activeSelf);
        Assert.Equal(2, Cards.childCount);

        // Binding another phone with IMEI B2 sends phone 7 a reset and clears A1's cards.
        Bind(6, 8, "B2", 0.3f);
        Assert.Equal("{\"table\":{\"sendToId\":7,\"message\":{\"reset\":\"\"}}}", TableApp.NextSent("reset"));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 0));
    }

    // Phones 7 (touch 5, A1) and 8 (touch 6, B2) on the table together; with video status 2 the
    // IMEI check runs every frame.
    static void TwoPhones(int videostatus)
    {
        TableApp.Start();
        TableApp.Feed(Phones((5, 0.3f, 0.5f), (6, 0.7f, 0.5f)));
        Assert.NotNull(TableApp.NextSent("\"2+6\""));
        TableApp.Relay.Send(7, Info(5, "A1", 1, videostatus));
        TableApp.Relay.Send(8, Info(6, "B2", 1, videostatus));
        // Waits until both phones have finished loading their picture lists.
        Assert.True(TableApp.RunUntil(() => PhoneStateValue.PhoneStateValues.Values.All(p => p.loadPicState == PhoneStateValue.LoadPictureState.End)));
        TableApp.Run(1);
    }

    // Each phone deals a card and resets: no card is left on the table.
    [Fact]
    public void ResetsOfTwoPhonesLeaveNoCard()
    {
        TwoPhones(1);
        TableApp.Relay.Send(7, Fapai(1, "1", "0"));
        TableApp.Relay.Send(8, Fapai(1, "-1", "0"));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 2));
        TableApp.Relay.Send(7, "{\"reset\":\"A1\"}");
        // The first reset takes off at least A1's card, and the second leaves none within two
        // seconds.
        Assert.True(TableApp.RunUntil(() => Cards.childCount < 2));
        TableApp.Relay.Send(8, "{\"reset\":\"B2\"}");
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 0, 2));
    }

    // The second phone's streamed card is cleared by the IMEI check; its next stream deals a new one.
    [Fact]
    public void StreamAfterTheIMEICheckDealsANewCard()
    {
        TwoPhones(2);
        string move = "{\"fapai_horizontalMove\":{\"horizontalMove\":\"0.1\",\"offset\":\"0.5\",\"id\":1,\"isVideo\":false}}";
        // With video status 2 the IMEI check clears phone 8's streamed card and sends phone 8 a
        // reset; a second stream then deals a new card.
        TableApp.Relay.Send(8, move);
        Assert.Equal("{\"table\":{\"sendToId\":8,\"message\":{\"reset\":\"\"}}}", TableApp.NextSent("reset"));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 0));
        TableApp.Relay.Send(8, move);
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 1, 2));
    }

    // Phones lifted with a card on the table and the IMEI check still pending: the panel closes.
    [Fact]
    public void LiftBeforeTheIMEICheckClosesThePanel()
    {
        TwoPhones(2);
        TableApp.Relay.Send(7, Fapai(1, "1", "0"));
        Assert.True(TableApp.RunUntil(() => Cards.childCount == 1));
        TableApp.Feed(Phones());
        // The panel must close even with a card up and the IMEI check still due.
        Assert.True(TableApp.RunUntil(() => !Boot.me.phoneManager.gameObject.activeSelf, 2));
    }

    // With no pictures on the server ("no file") a dealt card comes to rest without an exception.
    [Fact]
    public void CardFromAnEmptyPictureListRestsWithoutError()
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        // With the server's picture folder emptied, the phone's list comes back null.
        foreach (var f in Directory.GetFiles(Path.Combine(TableApp.WorkDir, "nginx/html/img/11234568"))) File.Delete(f);
        Assert.Null(Bind(5, 7, "A1").picDics);
        string log = TableApp.Logged(() =>
        {
            TableApp.Relay.Send(7, Fapai(1, "1", "0"));
            // The deal still sends imagesyn for id 1 and leaves one card, with no exception in the
            // log.
            Assert.NotNull(TableApp.NextSent("\"imageid\":1,"));
            TableApp.Run(0.2f);
        });
        Assert.Equal(1, Cards.childCount);
        Assert.DoesNotContain("Exception", log);
    }

    // The remote relay and file server on another loopback address (needUpdateRemote).
    sealed class Remote : IDisposable
    {
        /// <summary>
        /// Same port as the local relay, on the second loopback address.
        /// </summary>
        public readonly PhoneRelay Relay = new PhoneRelay(TableApp.RelayPort, "127.0.0.2");
        public readonly string Dir = TableApp.WorkDir + "-remote";
        readonly FileServer files;

        public Remote()
        {
            // Set before TableApp.Start so that the started app also sends to this host.
            Scenes.RemoteHost = "127.0.0.2";
            Relay.Start();
            files = new FileServer(Dir, 3391, "127.0.0.2");
            files.Start();
            TableApp.Start();
            Assert.NotNull(TableApp.NextSent("tableid"));
        }

        public void Dispose()
        {
            Scenes.RemoteHost = null;
            Relay.Stop();
            files.Stop();
            // Removes the remote file folder so that a later run starts empty.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }

    [Fact]
    public void ScreenshotIsUploadedToTheRemoteFileServer()
    {
        using (var remote = new Remote())
        {
            Assert.NotNull(TableApp.NextSent(remote.Relay.Received, "tableid"));
            TableApp.Relay.Send(7, "{\"screenshot\":\"\"}");
            string shot = Path.Combine(remote.Dir, "nginx/html/img/11234568/screenshot/screenshot.jpg");
            System.Drawing.Size size = default;
            // Polls until the file opens as an image; a missing or half-written file throws, and
            // the check runs again.
            Assert.True(TableApp.RunUntil(() =>
            {
                try { using (var img = System.Drawing.Image.FromFile(shot)) size = img.Size; } catch (Exception) { }
                return size.Width > 0;
            }));
            // The screenshot is 1080 by 607 and starts with FF D8, the JPEG start marker, here
            // read as a little-endian UInt16.
            Assert.Equal(new System.Drawing.Size(1080, 607), size);
            Assert.Equal(0xD8FF, BitConverter.ToUInt16(File.ReadAllBytes(shot), 0));
        }
    }

    // Broadcasts and messages to all phones go to both relays, remote phones are answered on the
    // remote one, and the remote one alone hears which pictures the table shows.
    [Fact]
    public void RemoteRelayGetsBroadcastsRemotePhonesAndShownImages()
    {
        using (var remote = new Remote())
        {
            var far = remote.Relay.Received;
            Assert.Equal("{\"tableid\":11234568,\"tablename\":\"" + System.Net.Dns.GetHostName() + "\"}", TableApp.NextSent(far, "tableid"));
            TableApp.Feed(Phones((5, 0.5f, 0.5f)));
            Assert.NotNull(TableApp.NextSent(far, "\"2+5\""));
            TableApp.Feed(Phones());
            // Lifting the phone sends videostatus 4 addressed to -999 on both relays.
            Assert.Equal("{\"table\":{\"sendToId\":-999,\"message\":{\"videostatus\":4}}}", TableApp.NextSent(far, "videostatus"));
            Assert.Contains("-999", TableApp.NextSent("videostatus\":4"));

            TableApp.Feed(Phones((6, 0.5f, 0.5f)));
            Assert.NotNull(TableApp.NextSent(far, "\"2+6\""));
            // A phone on the remote relay is answered with showui there, and since the remote file
            // server has no pictures, its list stays null.
            remote.Relay.Send(6000, Info(6, "R1", 1));
            Assert.Equal("{\"table\":{\"sendToId\":6000,\"message\":{\"showui\":\"\"}}}", TableApp.NextSent(far, "showui"));
            var s = PhoneStateValue.PhoneStateValues[6];
            Assert.True(TableApp.RunUntil(() => s.loadPicState == PhoneStateValue.LoadPictureState.End));
            Assert.Null(s.picDics);
            TableApp.Feed(Phones());

            var local = Bind(5, 7, "A1");
            TableApp.Relay.Send(7, Fapai(Id(local, "2.jpg"), "1", "1"));
            // The remote relay hears the name of the picture dealt locally, and empty after the
            // reset; the local relay hears neither.
            Assert.Equal("{\"table_showImages\":\"2.jpg\"}", TableApp.NextSent(far, "table_showImages"));
            TableApp.Relay.Send(7, "{\"reset\":\"A1\"}");
            Assert.Equal("{\"table_showImages\":\"empty\"}", TableApp.NextSent(far, "table_showImages"));
            Assert.DoesNotContain(PhoneTests.Drain(), m => m.Contains("table_showImages"));
        }
    }
}
