/*
 * Drives the app through its feed and touch input and checks the picture-card stack that a bottle
 * object deals onto the effect canvas. Each test starts the app, feeds one or two bottle lines and
 * runs time forward. It then reads the dealt cards front first through Cards and acts on them with
 * Swipe. The checks follow cards by index, so cards[0] still names the same card after it has gone
 * to the back.
 */
using System.Linq;
using LordeTraExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The picture-card stack of a bottle (PQ_SJ).
public class CardStackTests
{
    const string Bottle = "object 9 0 3 0.5 0.5 0.1 0.1\n";

    static Transform Canvas => GameObject.Find("OceanMainCamera").transform.Find("EffectCanvas");

    // The cards in the order they were dealt (each later one was put behind).
    static PQSpecialItem[] Cards(PQSpecialEffect fx) => fx.picsRoot.GetComponentsInChildren<PQSpecialItem>().Reverse().ToArray();

    // A finger down at one point and up at another, a frame apart.
    static void Swipe(int id, float x0, float x1, float y)
    {
        // With x0 equal to x1 the move covers no distance, which the tests use as a tap; 1100 to
        // 1300 is a 200 px flick.
        App.Input(string.Format("touch down {0} {1} {2}", id, x0, y));
        TableApp.Run(1f / 30);
        App.Input(string.Format("touch move {0} {1} {2}", id, x1, y));
        TableApp.Run(1f / 30);
        App.Input(string.Format("touch up {0} {1} {2}", id, x1, y));
        TableApp.Run(1f / 30);
    }

    static Sprite SpriteOf(PQSpecialItem card) => card.GetComponent<Image>().sprite;

    [Fact]
    public void BottleDealsCardsFlickTapAndTouchOutside()
    {
        TableApp.Start(relay: false);
        TableApp.Run(1);
        TableApp.Feed(TableApp.Head + Bottle);
        TableApp.Run(3);
        var fx = Canvas.GetComponentInChildren<PQSpecialEffect>();
        var cards = Cards(fx);
        Assert.Equal(fx.sprites.Take(5), cards.Select(SpriteOf));
        // Sibling index 4 of five makes the front card the last child, drawn over the others.
        Assert.Equal(4, cards[0].transform.GetSiblingIndex());
        // Scales fall from the front card to the back, and only the front card has flick and tap
        // turned on.
        Assert.Equal(new[] { 0.76f, 0.741f, 0.717f, 0.687f, 0.648f }, cards.Select(c => c.transform.localScale.z));
        Assert.Equal(new[] { true, false, false, false, false }, cards.Select(c => c.flickGesture.enabled && c.tap.enabled));

        Swipe(1, 1100, 1300, 300);
        TableApp.Run(2);
        // The flicked front card goes to the back with the back scale 0.648 and shows sprites[5],
        // the sprite after the five dealt; the next card grows to the front scale 0.76 and takes
        // flicks.
        Assert.Same(fx.sprites[5], SpriteOf(cards[0]));
        Assert.Equal(0, cards[0].transform.GetSiblingIndex());
        Assert.Equal(0.648f, cards[0].transform.localScale.x, 3);
        Assert.Equal(10.9f, cards[0].transform.localEulerAngles.z, 1);
        Assert.Equal(0.76f, cards[1].transform.localScale.x, 3);
        Assert.True(cards[1].flickGesture.enabled);

        var front = (RectTransform)cards[1].transform;
        // A swipe without movement is a tap: within half a second the front card is scaled to 2
        // and its transformer is on.
        Swipe(1, 1100, 1100, 300);
        TableApp.Run(0.5f);
        Assert.Equal(new Vector3(2, 2, 2), front.localScale);
        Assert.True(cards[1].transformer.enabled);

        // A touch by another finger far from the card sends it back to its stack scale, place and
        // pivot, and turns its transformer off.
        Swipe(2, 100, 100, 100);
        TableApp.Run(1);
        Assert.Equal(0.76f, front.localScale.x, 3);
        Assert.Equal(Vector2.zero, front.anchoredPosition);
        Assert.Equal(new Vector2(-0.0908f, 1.01f), front.pivot);
        Assert.False(cards[1].transformer.enabled);
    }

    // Two bottles make one stack; the front card takes flicks only once its turn has ended; the
    // sprites wrap round; lifting unloads the bundle, and a new bottle deals again.
    [Fact]
    public void OneStackFlicksAfterItsTurnAndGoes()
    {
        TableApp.Start(relay: false);
        TableApp.Run(1);
        TableApp.Feed(TableApp.Head + Bottle + "object 10 0 6 0.5 0.5 0.1 0.1\n");
        TableApp.Run(1);
        var fx = Canvas.GetComponentsInChildren<PQSpecialEffect>().Single();
        var cards = Cards(fx);
        Assert.Equal(5, cards.Length);
        // After only one second dealing is still under way, so this flick is ignored and the front
        // card keeps sprites[0].
        Swipe(1, 1100, 1300, 300);
        TableApp.Run(1);
        Assert.Same(fx.sprites[0], SpriteOf(cards[0]));

        // Only the first of two back-to-back flicks counts: cards[1] takes no flick until its turn
        // as front card has ended, so it still shows sprites[1].
        Swipe(1, 1100, 1300, 300);
        Swipe(1, 1100, 1300, 300);
        TableApp.Run(2);
        Assert.Same(fx.sprites[5], SpriteOf(cards[0]));
        Assert.Same(fx.sprites[1], SpriteOf(cards[1]));
        Swipe(1, 1100, 1300, 300);
        TableApp.Run(2);
        // After sprites[5] comes sprites[0], so the sprite index wraps round.
        Assert.Same(fx.sprites[0], SpriteOf(cards[1]));
        Assert.True(cards[2].flickGesture.enabled);

        // A frame with no objects lifts both bottles: the effect is destroyed, its bundle unloaded
        // and the canvas turned off.
        TableApp.Feed(TableApp.Head);
        TableApp.Run(0.2f);
        Assert.Empty(Canvas.GetComponentsInChildren<PQSpecialEffect>(true));
        Assert.Null(AssetBundleMgr._Instance.LoadAllAssetsFromBundle("lordetra.pqsjeffect"));
        Assert.False(Canvas.gameObject.activeSelf);

        TableApp.Feed(TableApp.Head + Bottle);
        TableApp.Run(2);
        // All five new cards are dealt at stack scales, the smallest of which is 0.648.
        Assert.Equal(5, Cards(Canvas.GetComponentInChildren<PQSpecialEffect>()).Count(c => c.transform.localScale.x > 0.6f));
    }
}
