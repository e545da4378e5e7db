/*
 * Places cups and a paddle tag through the feed and checks the cup effect they show on the effect
 * canvas: how many media items each cup fans out, where the cup and its fan stand, and that
 * lifting removes the effect and unloads its bundle. Media comes from numbered folders under
 * ExternalCup, which Media writes before the app's first frame. It can also come from paths
 * remembered in the effect manager's profile, which the last two tests set and read directly. Fans
 * counts items from the live hierarchy, so each check sees the state after the preceding Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LordeTraExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Cups, the paddle tag's menu and the remembered media paths: media come from <Assets/..>/ExternalCup.
public class CupEffectTests
{
    /// <summary>
    /// GetFullPath folds the .. so the folder sits beside Assets, not inside it.
    /// </summary>
    static readonly string Ext = Path.GetFullPath(Path.Combine(TableApp.Assets, "../ExternalCup"));
    const string Cup = "lordetra.pqnormalcupeffect";

    // Writes small PNG images (and empty .mp4 files) into the folder; returns their paths.
    static string[] Media(string folder, params string[] names)
    {
        Directory.CreateDirectory(folder);
        return names.Select(n =>
        {
            string p = Path.Combine(folder, n);
            // PNGs are real 4 by 4 images so they decode; any other name gets 16 zero bytes.
            if (n.EndsWith(".png")) using (var b = new System.Drawing.Bitmap(4, 4)) b.Save(p, System.Drawing.Imaging.ImageFormat.Png);
            else File.WriteAllBytes(p, new byte[16]);
            return p;
        }).ToArray();
    }

    static GameObject Canvas => GameObject.Find("OceanMainCamera").transform.Find("EffectCanvas").gameObject;
    static PQNormalCupEffect[] Effects => Canvas.GetComponentsInChildren<PQNormalCupEffect>(true);
    /// <summary>
    /// A null result from the bundle manager counts as unloaded.
    /// </summary>
    static bool Loaded(string bundle) => AssetBundleMgr._Instance.LoadAllAssetsFromBundle(bundle) != null;
    // The media items of each cup, in the order the cups came.
    static int[] Fans => Effects.SelectMany(e => e.GetComponentsInChildren<RectTransform>().Where(t => t.name.StartsWith("PQRandomItemsParent")))
        .Select(p => p.GetComponentsInChildren<PQMagicCup>().Length).ToArray();

    [Fact]
    public void CupFansItsMediaFollowsAndGoes()
    {
        TableApp.Start(relay: false);
        Media(Ext + "/0", "a.png", "b.png", "c.mp4");
        TableApp.Run(1);
        TableApp.Feed(TableApp.Head + "object 7 0 0 0.5 0.5 0.1 0.1\n");
        TableApp.Run(2);

        Assert.True(Canvas.activeInHierarchy);
        var cup = (RectTransform)Effects.Single().transform.GetChild(0);
        var fan = (RectTransform)Effects.Single().transform.GetChild(1);
        // Position fractions map onto the 1920 by 1080 canvas: 0.5, 0.5 gives 960, 540.
        Assert.Equal(new Vector2(960, 540), cup.anchoredPosition);
        var items = fan.GetComponentsInChildren<PQMagicCup>();
        Assert.Equal(3, items.Length);
        Assert.True(TableApp.RunUntil(() => items.All(i => i.rawImage.texture != null)));
        // The two PNGs give textures 4 wide; the video item's texture is 16 wide.
        Assert.Equal(new[] { 4, 4, 16 }, items.Select(i => i.rawImage.texture.width).OrderBy(w => w));
        foreach (var i in items)
        {
            float r = ((RectTransform)i.transform).anchoredPosition.magnitude;
            // Items sit on one of two rings, 500 or 550 px from the fan's centre.
            Assert.True(Math.Abs(r - 500) < 1 || Math.Abs(r - 550) < 1, "radius " + r);
            // Each line runs from its item, point 0, to the cup, point 1.
            Assert.Equal(cup.position, i.lineRenderer.GetPosition(1));
            Assert.Equal(i.transform.position, i.lineRenderer.GetPosition(0));
        }

        // Moving to x 0.25 puts the cup at 0.25 × 1920 = 480 within half a second, while the fan
        // still stands at 960 and catches up only after another second.
        TableApp.Feed(TableApp.Head + "object 7 0 0 0.25 0.5 0.1 0.1\n");
        TableApp.Run(0.5f);
        Assert.Equal(new Vector2(480, 540), cup.anchoredPosition);
        Assert.Equal(new Vector2(960, 540), fan.anchoredPosition);
        TableApp.Run(1);
        Assert.Equal(new Vector2(480, 540), fan.anchoredPosition);

        // An empty frame lifts the cup: the effect goes, the canvas turns off and the bundle is
        // unloaded.
        TableApp.Feed(TableApp.Head);
        TableApp.Run(0.2f);
        Assert.Empty(Effects);
        Assert.False(Canvas.activeInHierarchy);
        Assert.False(Loaded(Cup));
    }

    // One effect holds up to 6 cups; the n-th plain cup shows folder n-1, a cup without media does
    // no harm, lifting one keeps the rest, the last one unloads; a NORMAL_CUP_PQ shows folder 5001.
    [Fact]
    public void CupsShareOneEffectUpToSix()
    {
        TableApp.Start(relay: false);
        Media(Ext + "/0", "a.png");
        Media(Ext + "/1", "a.png", "b.png");
        Media(Ext + "/5001", "a.png", "b.png", "c.png", "d.png");
        TableApp.Run(1);
        // cups(from) lists objects from to 7 at x 0.from up to 0.7, so cups(1) makes seven cups at
        // 192, 384 and on up to 1344 px.
        Func<int, string> cups = from => string.Concat(Enumerable.Range(from, 8 - from).Select(i => "object " + i + " 0 0 0." + i + " 0.5 0.05 0.05\n"));
        TableApp.Feed(TableApp.Head + cups(1));
        TableApp.Run(2);
        Assert.Single(Effects);
        // Of the seven cups, the one effect takes six: cup 1 fans folder 0's single image, cup 2
        // fans folder 1's two, and the rest have no folder and fan nothing.
        Assert.Equal(new[] { 1, 2, 0, 0, 0, 0 }, Fans);

        // Object 1 is lifted and objects 2 to 7 stay: the effect counts six, and nothing stands at
        // 192, 540, object 1's place at x 0.1.
        TableApp.Feed(TableApp.Head + cups(2));
        TableApp.Run(0.2f);
        Assert.Equal(6, Effects.Single().EffectNums);
        Assert.DoesNotContain(Effects.Single().GetComponentsInChildren<RectTransform>(), t => t.anchoredPosition == new Vector2(192, 540));
        Assert.True(Loaded(Cup));

        TableApp.Feed(TableApp.Head);
        TableApp.Run(0.2f);
        Assert.Empty(Effects);
        Assert.False(Loaded(Cup));
        Assert.False(Canvas.activeInHierarchy);

        // This single object line gives a NormalCup_PQ effect, whose fan shows the four images of
        // folder 5001.
        TableApp.Feed(TableApp.Head + "object 3 0 1 0.5 0.5 0.1 0.1\n");
        TableApp.Run(0.2f);
        Assert.Equal(PQNormalEffectMgr.NormalEffectType.NormalCup_PQ, Effects.Single().NormalEffectType);
        Assert.Equal(new[] { 4 }, Fans);
    }

    /// <summary>
    /// Hierarchy path of the paddle tag's menu under the cup effect; button names are appended to
    /// it.
    /// </summary>
    const string Menu = "OceanMainCamera/EffectCanvas/NormalCup(Clone)/NormalCupProPrefab(Clone)/";

    // A paddle tag (type 3, TagPro.xml's Ocean entry) shows its menu and item 1's media from
    // ExternalCup/10003/1, a pressed item shows its own; lifting the tag takes the effect and the
    // bundle. The tag detail has no angle, so turning the menu is not reachable from the feed.
    [Fact]
    public void PaddleTagShowsItsMenuAndThePressedItemUntilLifted()
    {
        TableApp.Start(relay: false);
        Media(Ext + "/10003/1", "a.png");
        Media(Ext + "/10003/3", "a.png", "b.png", "c.png");
        TableApp.Run(1);
        TableApp.Frame("tag 1 0 3 0.5 0.5 0.1 0.1\n", 0.5f);
        var menu = GameObject.Find(Menu.TrimEnd('/'));
        Assert.Equal(new[] { "Fish", "Coral", "Whales", "Turtles" }, menu.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { 1 }, Fans);

        // Btn3 fans the three images of 10003/3; Btn2 has no folder, so its fan is empty.
        App.Input("click " + Menu + "Btn3");
        TableApp.Run(1.5f);
        Assert.Equal(new[] { 3 }, Fans);
        App.Input("click " + Menu + "Btn2");
        TableApp.Run(1.5f);
        Assert.Equal(new[] { 0 }, Fans);

        // This tag line lifts the tag, and the effect, its bundle and the canvas all go.
        TableApp.Frame("tag 1 2 3 0.5 0.5 0.1 0.1\n");
        Assert.Empty(Effects);
        Assert.False(Loaded(Cup));
        Assert.False(Canvas.activeInHierarchy);
    }

    [Fact]
    public void RememberedPathsFeedTheCup()
    {
        TableApp.Start(relay: false);
        Media(Ext + "/0", "a.png");
        Media(Ext + "/1", "a.png", "b.png", "c.png");
        var mgr = PQNormalEffectMgr._Instance;
        Assert.False(mgr.HasProfile(out _));
        // Two remembered paths are stored under key 0, the key that goes with folder 0.
        foreach (var p in Media(Path.Combine(TableApp.WorkDir, "up"), "u1.png", "u2.mp4")) mgr.AddProfilePath(p, 0);
        TableApp.Run(1);
        TableApp.Feed(TableApp.Head + "object 1 0 0 0.2 0.5 0.1 0.1\nobject 2 0 0 0.7 0.5 0.1 0.1\n");
        TableApp.Run(1);
        // Cup 1 fans the two remembered files instead of folder 0's one image; cup 2, with nothing
        // remembered, fans folder 1's three.
        Assert.Equal(new[] { 2, 3 }, Fans);
    }

    // Per-key lists: add, delete the first match, drop an emptied key, drop paths whose files are
    // gone, and clear all on a profile version change.
    [Fact]
    public void ProfileListsKeepAndDropPaths()
    {
        TableApp.Start(relay: false);
        var mgr = PQNormalEffectMgr._Instance;
        mgr.HasProfile(out _);
        var f = Media(Path.Combine(TableApp.WorkDir, "up"), "a.png", "b.png", "c.png");
        mgr.AddProfilePath(f[0], 0);
        mgr.AddProfilePath(f[1], 0);
        // Adding f[1] twice stores it twice, because the list keeps duplicates.
        mgr.AddProfilePath(f[1], 0);
        mgr.AddProfilePath(f[2], 3);
        Assert.True(mgr.HasProfileKey(3));
        Assert.False(mgr.HasProfileKey(1));
        // Deleting removes only the first match, so one f[1] remains; deleting a path that is not
        // listed changes nothing.
        mgr.DeleteProfilePath(f[1], 0);
        mgr.DeleteProfilePath("nothing", 3);
        Assert.True(mgr.HasProfile(out var lists));
        Assert.Equal(f[0] + ";" + f[1] + ";", lists[0]);
        Assert.Equal(f[2] + ";", lists[3]);

        // Emptying key 3's list drops the key.
        mgr.DeleteProfilePath(f[2], 3);
        Assert.False(mgr.HasProfileKey(3));
        File.Delete(f[1]);
        // HasProfile drops paths whose files are gone, so only f[0] is left; once f[0] is deleted
        // too, key 0 goes and there is no profile.
        Assert.True(mgr.HasProfile(out lists));
        Assert.Equal(new Dictionary<int, string> { { 0, f[0] + ";" } }, lists);
        File.Delete(f[0]);
        Assert.False(mgr.HasProfile(out lists));
        Assert.False(mgr.HasProfileKey(0));

        mgr.AddProfilePath(f[2], 1);
        // A stored version other than the current one clears every list, and HasProfile then
        // writes the version back as 1.
        PlayerPrefs.SetInt("CurrentProfileVersion", 0);
        Assert.False(mgr.HasProfile(out lists));
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentProfileVersion"));
    }
}
