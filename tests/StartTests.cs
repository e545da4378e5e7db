/*
 * Boots the table app with no relay, starts the relay afterwards, and checks that the table still
 * announces its id and host name, stores the id, fills its image folder and opens settings on a
 * click.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    // The start: texts, serial, table id, default content, relay flag, device polling, input.
    [Fact]
    public void StartsOnTheFeedAndJoinsTheRelay()
    {
        TableApp.Start(relay: false);
        // Five seconds of game time is 150 frames of 1/30 s.
        TableApp.Run(5);
        Assert.NotNull(LordeTra.Phone.NetManager.me.PqmlSockets);
        TableApp.StartRelay();
        // Runs frames for up to 10 s of real time until the relay holds a message containing
        // tableid; null if none arrives.
        string flag = TableApp.NextSent("tableid", 10);
        Assert.Equal("{\"tableid\":11234568,\"tablename\":\"" + System.Net.Dns.GetHostName() + "\"}", flag);
        Assert.Equal("11234568", PlayerPrefs.GetString("pq_table_id"));
        Assert.Equal(3, Directory.GetFiles(Path.Combine(TableApp.WorkDir, "nginx/html/img/11234568")).Length);

        LordeTraExample.App.Input("click Scene/SettingCanvas/SettingBtn");
        Assert.True(GlobalSettingMgr.instance.isSettingOpened);
    }
}
