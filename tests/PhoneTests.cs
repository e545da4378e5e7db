/*
 * Builds the table's touch feed and a phone's identification message, then drives placement,
 * identification, binding, the ripple panel and the lift of a phone. Bind performs the steps in
 * the order the app needs: the feed with the phone's touch object, the "2+<touch>" broadcast, the
 * phone's info through the relay, the showui reply, and then waiting for the picture list plus one
 * more second. Phones, Info, Bind and Drain are public and static, so other tests can reuse them.
 * Drain empties TableApp.Sent, so later checks see only messages sent after it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LordeTra.Phone;
using UnityEngine;
using Xunit;

// Phones on the table: the relay link, a phone placed and identified, the ripple and phone panel.
public class PhoneTests
{
    /// <summary>
    /// The registration message expected once the relay link reconnects, carrying the name saved
    /// while it was down.
    /// </summary>
    public const string Flag = "{\"tableid\":11234568,\"tablename\":\"Bar 1\"}";

    // The feed with phones (touch id, centre x, y) lying on the table.
    public static string Phones(params (int id, float x, float y)[] phones)
    {
        // Each phone becomes one "object" line after TableApp.Head, and InvariantCulture keeps the
        // decimal point, e.g. (5, 0.5f, 0.5f) gives "object 5 0 2 0.5 0.5 0.06 0.2"; with no
        // phones only the head is sent, which the ripple test uses as a lift.
        return TableApp.Head + string.Concat(phones.Select(p =>
            string.Format(CultureInfo.InvariantCulture, "object {0} 0 2 {1} {2} 0.06 0.2\n", p.id, p.x, p.y)));
    }

    public static string Info(int touch, string imei, int platform, int videostatus = 1)
    {
        // The four sizes are sent as strings while touchid, videostatus and platform are numbers;
        // the app is expected to parse the sizes to the floats 2.5, 4, 2.8 and 5.6.
        return "{\"FaPai_Android_Info\":{\"touchid\":" + touch + ",\"image_width_inch\":\"2.5\",\"image_height_inch\":\"4\"," +
            "\"screen_width_inch\":\"2.8\",\"screen_height_inch\":\"5.6\",\"imei\":\"" + imei + "\",\"videostatus\":" + videostatus + ",\"platform\":" + platform + "}}";
    }

    // Places a phone, lets it identify itself and waits for its pictures and the phone panel.
    public static PhoneStateValue Bind(int touch, int phone, string imei, float x = 0.5f, float y = 0.5f)
    {
        TableApp.Feed(Phones((touch, x, y)));
        // The quotes around "2+touch" keep, for example, 2+5 from matching 2+50.
        Assert.NotNull(TableApp.NextSent("\"2+" + touch + "\""));
        TableApp.Relay.Send(phone, Info(touch, imei, 1));
        Assert.NotNull(TableApp.NextSent("showui"));
        var state = PhoneStateValue.PhoneStateValues[touch];
        // RunUntil returns false when it times out, so a picture list that never finishes fails
        // the test instead of hanging it.
        Assert.True(TableApp.RunUntil(() => state.loadPicState == PhoneStateValue.LoadPictureState.End));
        TableApp.Run(1);
        return state;
    }

    public static List<string> Drain()
    {
        var list = new List<string>();
        while (TableApp.Sent.TryTake(out var m)) list.Add(m);
        return list;
    }

    [Fact]
    public void RelayLinkSendsTheSavedNameAndReconnectsAfterTheRelayComesBack()
    {
        TableApp.Start();
        Assert.NotNull(TableApp.NextSent("tableid"));
        // The name is saved after the first registration, so only the message sent on reconnect
        // can carry it.
        PlayerPrefs.SetString("pq_table_name", "Bar 1");

        TableApp.StopRelay();
        // The dropped link ends the receive loop; it does not spin on empty reads.
        var cpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
        System.Threading.Thread.Sleep(1000);
        // Under half a second of CPU during a one-second sleep; a loop spinning on empty reads
        // would use close to the whole second.
        Assert.True(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - cpu < System.TimeSpan.FromSeconds(0.5));
        TableApp.Run(5);
        TableApp.StartRelay();
        TableApp.Run(4);
        Assert.Equal(Flag, TableApp.NextSent("tableid", 2));
    }

    // A portrait screen has more cell rows than columns.
    [Fact]
    public void PortraitScreenStartsWithoutError()
    {
        // Logged collects the log written while the action runs, so any exception logged during
        // startup on the portrait screen fails the test.
        Assert.DoesNotContain("Exception", TableApp.Logged(() => { TableApp.Start(width: 1440, height: 2560); TableApp.Run(0.1f); }));
    }

    [Fact]
    public void PlacedPhoneIsIdentifiedAndLoadsItsPictureList()
    {
        TableApp.Start();
        TableApp.Feed(Phones((5, 0.5f, 0.5f)));
        // Placing touch object 5 makes the table broadcast videostatus "2+5" to every phone.
        Assert.Equal("{\"table_brocast\":{\"videostatus\":\"2+5\"}}", TableApp.NextSent("table_brocast"));
        TableApp.Relay.Send(7, Info(5, "A1", 1));
        // The showui reply goes to relay id 7, the sender of the info, and not to the touch id.
        Assert.Equal("{\"table\":{\"sendToId\":7,\"message\":{\"showui\":\"\"}}}", TableApp.NextSent("showui"));
        var s = PhoneStateValue.PhoneStateValues[5];
        Assert.Equal(7, s.phoneId);
        Assert.Equal("A1", s.IMEI);
        Assert.Equal(new[] { 2.5f, 4f, 2.8f, 5.6f }, new[] { s.image_width_inch, s.image_height_inch, s.screen_width_inch, s.screen_height_inch });
        Assert.Equal(PhoneStateValue.Command.PTT_Stay_Standard, s.entry_show_effect);
        Assert.True(TableApp.RunUntil(() => s.loadPicState == PhoneStateValue.LoadPictureState.End));
        // The picture dictionary has no set order, so the names are sorted before comparing.
        Assert.Equal(new[] { "1.jpg", "2.jpg", "3.png" }, s.picDics.Values.Select(p => p.name).OrderBy(n => n));
    }

    // Unknown touch ids are ignored, platform 0 gets no showui, platform 4 waits 2 s, a bound phone
    // keeps its phone id.
    [Fact]
    public void IdentificationFollowsTouchPlatformAndBinding()
    {
        TableApp.Start();
        TableApp.Feed(Phones((5, 0.3f, 0.5f), (6, 0.7f, 0.5f)));
        Assert.NotNull(TableApp.NextSent("\"2+6\""));
        // Touch 8 is not on the table, so this message is ignored; the HasPhoneId check below
        // confirms phone 9 was never bound.
        TableApp.Relay.Send(9, Info(8, "X", 1));
        // Platform 0 is bound (phoneId becomes 7) but gets no showui.
        TableApp.Relay.Send(7, Info(5, "A1", 0));
        TableApp.Relay.Send(8, Info(6, "B2", 4));
        Assert.True(TableApp.RunUntil(() => PhoneStateValue.PhoneStateValues[5].phoneId == 7));
        TableApp.Run(1);
        // One second in, the platform 4 phone is still unbound; its binding and showui arrive only
        // after the 2 s wait.
        Assert.Equal(-999, PhoneStateValue.PhoneStateValues[6].phoneId);
        Assert.Equal("{\"table\":{\"sendToId\":8,\"message\":{\"showui\":\"\"}}}", TableApp.NextSent("showui"));
        Assert.Equal(8, PhoneStateValue.PhoneStateValues[6].phoneId);
        // Touch 5 is already bound to phone 7, so an identification from phone 10 for the same
        // touch leaves the binding unchanged.
        TableApp.Relay.Send(10, Info(5, "C3", 1));
        TableApp.Run(0.5f);
        Assert.Equal(7, PhoneStateValue.PhoneStateValues[5].phoneId);
        Assert.False(PhoneStateValue.HasPhoneId(9, out _));
        Assert.DoesNotContain(Drain(), m => m.Contains("showui"));
    }

    /// <summary>
    /// The panel appears between 0.6 s and 0.9 s after identification, and the phone's position
    /// decides where it is placed. The scan-line messages follow in a set order, and lifting the
    /// phone removes everything.
    /// </summary>
    [Fact]
    public void RipplePanelShowsAfterTheDelaySweepsScanLinesAndLiftEndsIt()
    {
        TableApp.Start();
        TableApp.Feed(Phones((5, 0.25f, 0.25f)));
        Assert.NotNull(TableApp.NextSent("\"2+5\""));
        TableApp.Relay.Send(7, Info(5, "A1", 1));
        Assert.NotNull(TableApp.NextSent("showui"));
        var panel = Boot.me.phoneManager;
        var effect = panel.GetComponent<L_PhoneEffect>();
        TableApp.Run(0.6f);
        Assert.False(panel.gameObject.activeSelf);
        TableApp.Run(0.3f);
        Assert.True(panel.showeffect);
        // These values fit the default 1920x1080 screen: x 0.25 of 1920 is 480, and 810 is 0.75 of
        // 1080, so the feed's y counts from the top while the anchored position counts from the
        // bottom.
        Assert.Equal(new Vector2(480, 810), panel.rectTransform.anchoredPosition);
        Assert.True(effect.background.gameObject.activeSelf);

        Drain();
        TableApp.Run(1.2f);
        Assert.True(effect.background.enabled);
        var sent = Drain();
        // Within 1.2 s an imagesyn with imageid -10000 goes to phone 7, while -9999 has not been
        // sent yet; -9999 follows within the next 4 s.
        Assert.Contains(sent, m => m.StartsWith("{\"table\":{\"sendToId\":7,\"message\":{\"imagesyn\":{") && m.Contains("\"imageid\":-10000"));
        Assert.DoesNotContain(sent, m => m.Contains("-9999"));
        TableApp.Run(4);
        Assert.Contains(Drain(), m => m.Contains("\"imageid\":-9999"));

        TableApp.Feed(Phones());
        // Lifting the phone sends videostatus 4 addressed to -999.
        Assert.Equal("{\"table\":{\"sendToId\":-999,\"message\":{\"videostatus\":4}}}", TableApp.NextSent("videostatus"));
        TableApp.Run(0.1f);
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(effect.background.gameObject.activeSelf);
        // The lift removes the phone's state entry as well as hiding the panel.
        Assert.Empty(PhoneStateValue.PhoneStateValues);
    }
}
