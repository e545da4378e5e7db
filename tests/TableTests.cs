/*
 * Each test starts a fresh app without the phone relay through TableApp.Start, lets it settle for
 * half a second, then drives it with detection-feed frames (Frame, Feed) or injected touches
 * (App.Input) and checks the effects, managers, warning tip and ships. The tests rely on Start
 * resetting the shared static state, so a test may leave objects or touches behind. Frame always
 * prefixes the feed head, with status 0, while Feed writes the text exactly as given.
 */
using System.Collections.Generic;
using System.Linq;
using LordeTra.UpdateWork;
using LordeTraExample;
using UnityEngine;
using Xunit;
using static TableApp;

// Objects read from the device and finger touches on the table.
public class TableTests
{

    /// <summary>
    /// Finds the first object on the effect canvas, including inactive ones, whose name starts with
    /// the given text; null when there is none.
    /// </summary>
    static GameObject Effect(string name)
    {
        return OceanMainCamera._instace.allCanvas[(int)OceanMainCamera.CanvasType.EffectCanvas]
            .GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name.StartsWith(name));
    }

    // A cup read from the feed gets its effect where the device saw it; lifting it removes it.
    [Fact]
    public void CupOnTheTableShowsItsEffect()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.5f);
        Frame("object 7 0 0 0.25 0.1 0.05 0.05\n");
        // The feed's 0.25 and 0.1 map onto the 1920x1080 screen with y counted from the top: 0.25
        // × 1920 = 480 and (1 − 0.1) × 1080 = 972.
        Assert.Equal(new Vector2(480, 972), ((RectTransform)Effect("NormalCupPrefab").transform).anchoredPosition);
        // An empty frame still carries the head, so the device works but the cup is gone.
        Frame("");
        Assert.Null(Effect("NormalCupPrefab"));
        Assert.False(PQNormalEffectMgr._Instance.hasNormalEffect);
    }

    // Bottle and phone go their own ways; an object gone from the frame or marked removed loses
    // its effect, and an empty frame clears every one.
    [Fact]
    public void EachKindOfObjectGoesItsWay()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.5f);
        const string cup = "object 7 0 0 0.25 0.1 0.05 0.05\n", bottle = "object 8 0 3 0.5 0.5 0.05 0.05\n";
        // Four objects, with ids 7, 8, 9 and 6 and third fields 0, 3, 2 and 1: id 9 is kept as a
        // phone state with no normal effect.
        Frame(cup + bottle + "object 9 0 2 0.7 0.5 0.1 0.2\nobject 6 0 1 0.2 0.6 0.05 0.05\n");
        Assert.NotNull(Effect("PQSJEffect"));
        Assert.True(PQNormalEffectMgr._Instance.HasEffectId(8));
        Assert.True(LordeTra.Phone.PhoneStateValue.PhoneStateValues.ContainsKey(9));
        Assert.False(PQNormalEffectMgr._Instance.HasEffectId(9));
        Assert.True(PQNormalEffectMgr._Instance.HasEffectId(6));
        // The cup's second field becomes 2, which marks it removed, while object 6 is simply
        // missing from this frame.
        Frame(cup.Replace(" 0 0 0.25", " 2 0 0.25") + bottle);
        Assert.False(PQNormalEffectMgr._Instance.HasEffectId(7));
        Assert.False(PQNormalEffectMgr._Instance.HasEffectId(6));
        Assert.True(PQNormalEffectMgr._Instance.HasEffectId(8));
        Frame(cup);
        Assert.False(PQNormalEffectMgr._Instance.HasEffectId(8));
        Assert.Null(Effect("PQSJEffect"));
        Frame("");
        Assert.False(PQNormalEffectMgr._Instance.hasNormalEffect);
    }

    // The device status shows its warning once and hides it at 0; polling stops while the device
    // is down, and the table is read again afterwards.
    [Fact]
    public void DeviceStatusWarnsAndGatesPolling()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.5f);
        var main = OceanMainCamera._instace;
        var tip = main.cameraDeviceTextTip;
        const string cup = "object 7 0 0 0.25 0.1 0.05 0.05\n";
        // A frame of just "status -3" with no head; the 1.1 s run gives the app time to read the
        // status before the cup appears.
        TableApp.Feed("status -3\n");
        TableApp.Run(1.1f);
        TableApp.Feed("status -3\n" + cup);
        TableApp.Run(0.2f);
        Assert.True(tip.transform.parent.gameObject.activeSelf);
        Assert.Equal("Please check that the touch frame is connected correctly.", tip.text);
        // While the device is down, the cup in the feed must not be read.
        Assert.False(main.hasWorkingDevice || PQNormalEffectMgr._Instance.HasEffectId(7));
        // A second non-zero status does not replace the warning already shown.
        TableApp.Feed("status 2\n" + cup);
        TableApp.Run(1.1f);
        Assert.Equal("Please check that the touch frame is connected correctly.", tip.text);
        // Frame writes the head with status 0, which hides the tip and lets the cup be read again.
        Frame(cup, 1.1f);
        Assert.False(tip.transform.parent.gameObject.activeSelf);
        Assert.True(main.hasWorkingDevice && PQNormalEffectMgr._Instance.HasEffectId(7));

        TableApp.Feed("status 1\n");
        TableApp.Run(1.1f);
        Assert.Equal("Please check that the light field sensor is connected correctly.", tip.text);
        // Status 1 leaves hasWorkingDevice true; the cup's effect goes because this feed has no
        // cup line.
        Assert.True(main.hasWorkingDevice);
        Assert.False(PQNormalEffectMgr._Instance.HasEffectId(7));
        // A status of 0 in between, so that status 7 shows its own warning.
        Frame("", 1.1f);
        TableApp.Feed("status 7\n");
        TableApp.Run(1.1f);
        Assert.Equal("The detection service has stopped. Please restart the software.", tip.text);
    }

    // A finger's pointer raises the PQTouch events, is counted, and steers the first ship to it,
    // which stops within 1 unit.
    [Fact]
    public void FingerTouchesAreReportedAndSteerAShip()
    {
        TableApp.Start(relay: false);
        TableApp.Run(0.5f);
        var input = InputManager._Instance;
        var seen = new List<PQTouch>();
        input.TouchesAdded += (s, e) => seen.Add(e.touch);
        input.TouchesUpdated += (s, e) => seen.Add(e.touch);
        input.TouchesRemoved += (s, e) => seen.Add(e.touch);
        App.Input("touch down 3 300 200");
        TableApp.Run(0.1f);
        // The app assigns its own touch id, which need not be the 3 given in the input.
        int id = seen[0].id;
        Assert.Equal(1, input.touchCount);
        App.Input("touch move 3 1500 800");
        TableApp.Run(0.1f);
        Assert.Equal(new Vector2(1500, 800), input.GetTouch(id).position);
        var ship = ResourceMgr._Instance.ships[0];
        // The target is the touch point projected through the ship canvas's camera at depth 100.
        var target = ship.parent.GetComponent<Canvas>().worldCamera.ScreenToWorldPoint(new Vector3(1500, 800, 100));
        TableApp.Run(4f);
        Vector3 stopped = ship.position;
        TableApp.Run(0.5f);
        Assert.True(Vector3.Distance(ship.position, target) < 1);
        // The position must not change during the extra half second, which shows the ship has
        // stopped.
        Assert.Equal(stopped, ship.position);
        App.Input("touch up 3 1500 800");
        TableApp.Run(0.1f);
        Assert.Equal(0, input.touchCount);
        Assert.Equal(new[] { PQTouchState.Begin, PQTouchState.Updated, PQTouchState.End }, seen.Select(t => t.Inter_Phase).ToArray());
        Assert.All(seen, t => Assert.Equal(id, t.id));
        Assert.Equal(new Vector2(300, 200), seen[0].position);
        Assert.Equal(new Vector2(1500, 800), seen[2].position);
    }

    // Ships wander: a 4 s turn, then a move at speed 5 to a point in view. No finger steers while
    // the settings panel is open.
    [Fact]
    public void ShipsWanderAndOnlyFingersSteerOutsideSettings()
    {
        TableApp.Start(relay: false);
        // One frame creates the ships before the start position is recorded.
        App.Frame(1f / 30);
        var ship = ResourceMgr._Instance.ships[0];
        Vector3 from = ship.position, last = from;
        float t = 0, began = -1, ended = -1;
        // began is the first frame on which the ship moved and ended is the first still frame
        // after that; the loop gives up after 30 s.
        while (ended < 0 && t < 30)
        {
            App.Frame(1f / 30);
            t += 1f / 30;
            bool moved = ship.position != last;
            last = ship.position;
            if (moved && began < 0) began = t;
            else if (!moved && began >= 0) ended = t;
        }
        Assert.InRange(began, 3.9f, 4.2f);
        float d = Vector3.Distance(from, last);
        // At speed 5 a move of distance 20 takes 4 s, so the check accepts 3.9 to 4.1 s.
        Assert.InRange(ended - began, d / 5 - 0.1f, d / 5 + 0.1f);
        var p = ship.parent.GetComponent<Canvas>().worldCamera.WorldToScreenPoint(last);
        Assert.InRange(p.x, 0, Screen.width);
        Assert.InRange(p.y, 0, Screen.height);

        var input = InputManager._Instance;
        int events = 0;
        input.TouchesAdded += (s, e) => events++;
        App.Input("click Scene/SettingCanvas/SettingBtn");
        App.Input("touch down 1 1800 100");
        TableApp.Run(0.2f);
        // With the settings open, the touch is still reported once, and the ship keeps its iTween.
        Assert.Equal(1, events);
        Assert.NotNull(ship.GetComponent<iTween>());
    }
}
