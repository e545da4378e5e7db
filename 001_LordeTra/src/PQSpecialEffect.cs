/*
 * Shows a fanned stack of five picture items for one effect id at a time. Load positions the first
 * child and starts a coroutine that spawns the items from an asset bundle, fading and rotating
 * each into its slot from the angles and scales tables. A flick on the front item, relayed from
 * PQSpecialItem, spins that item to the back slot with the next sprite while the others move one
 * slot forward. Dispose releases the id; once no id remains, it unloads the bundle and marks the
 * effect for re-initialisation.
 */
using DG.Tweening;
using LordeTra;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PQSpecialEffect : PQNormalBaseEffect
{
    public RectTransform picsRoot;

    private RectTransform root;
    public Sprite[] sprites;
    /// <summary>
    /// Target scale and Z angle for each slot, slot 0 being the front; both tables have five
    /// entries, one per spawned item.
    /// </summary>
    float[] scales;
    float[] angles;
    private bool inited;
    private List<PQSpecialItem> _pqhwItems;
    /// <summary>
    /// Index into _pqhwItems of the item that currently sits in slot 0.
    /// </summary>
    private int curShowItemIndex;
    /// <summary>
    /// Set while a flick tween runs, so a second flick is ignored until it completes.
    /// </summary>
    private bool hasTween;

    /// <summary>
    /// Only one id can hold this effect at a time; a load for another id while one is shown is
    /// ignored.
    /// </summary>
    private const int maxWineNum = 1;

    private const string bundleName = "pqsjeffect";

    /// <summary>
    /// Seconds between spawning consecutive items.
    /// </summary>
    public float spawInternal = 0.1333f;

    /// <summary>
    /// Index of the sprite last shown. It starts at 4 because the spawn loop uses sprites 0 to 4,
    /// so the first flick shows sprite 5 or wraps to 0.
    /// </summary>
    int loadImageIndex = 4;

    protected override void UpdateEffect(int id, Vector2 pos, float angle = 0f)
    {
        if (!effectObjs.ContainsKey(id))
        {
            return;
        }

        // Only the stack root moves; the items keep their slot transforms.
        root.anchoredPosition = pos;
    }

    /// <summary>
    /// Resets the stack state; runs on the first Load and again after Dispose has cleared inited.
    /// </summary>
    void Init()
    {
        scales = new float[] { 0.76f, 0.741f, 0.717f, 0.687f, 0.648f };
        angles = new float[] { 0f, 1.9f, 4.2f, 7.1f, 10.9f };
        _pqhwItems = new List<PQSpecialItem>();
        hasTween = false;
        curShowItemIndex = 0;
        loadImageIndex = 4;
        inited = true;
    }

    public override void Load(int id, Vector3 pos, float angle = 0f)
    {
        if (!inited)
        {
            Init();
        }

        base.Load(id, pos);

        if (!effectObjs.ContainsKey(id))
        {
            // 如果满足现在的播放特效的数量数小于最大数量则可进行播放
            if (effectNums < maxWineNum)
            {
                effectNums++;
                effectObjs.Add(id, new TagTransInfo());
                effectObjs[id].rectTransform = transform as RectTransform;
                // root is the first child, and it is what UpdateEffect later moves.
                root = transform.GetChild(0) as RectTransform;
                root.anchoredPosition = pos;
                StartCoroutine(LoadSpecailEffect(id, pos, angle));
            }
        }
        else
        {
            UpdateEffect(id, pos, angle);
        }
    }

    IEnumerator LoadSpecailEffect(int id, Vector3 pos, float angle = 0f)
    {
        GameObject prefab = AssetBundleMgr._Instance.LoadAssetFromBundle<GameObject>("lordetra." + bundleName, "EffectItem");
        // If the prefab is not found, no items are spawned.
        if (prefab)
        {
            for (int i = 0; i < 5; i++)
            {
                GameObject item = Instantiate<GameObject>(prefab, picsRoot);
                // Each item starts rotated 35 degrees, transparent and at scale 0.4, then tweens
                // into its slot.
                item.transform.localRotation = Quaternion.Euler(0f, 0f, 35f);
                Image image = item.GetComponent<Image>();
                image.color = new Color(1f, 1f, 1f, 0f);
                // With fewer than five sprites, the remaining items reuse the last sprite.
                if (i > sprites.Length - 1)
                {
                    image.sprite = sprites[sprites.Length - 1];
                }
                else
                {
                    image.sprite = sprites[i];
                }

                // Each new item moves to the first sibling position and is drawn beneath the
                // earlier ones, so item 0 ends on top.
                item.transform.SetAsFirstSibling();
                item.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                PQSpecialItem pqhwItem = item.GetComponent<PQSpecialItem>();
                pqhwItem.SetInteract(false);
                pqhwItem.SetEffect(this);

                _pqhwItems.Add(pqhwItem);
                int index = i;
                // Only the front item becomes interactive, and only after its 1.5 s rotation
                // finishes.
                if (index == 0)
                {
                    item.transform.DOLocalRotate(new Vector3(0f, 0f, angles[index]), 1.5f).SetEase(Ease.OutCubic).OnComplete(() =>
                    {
                        pqhwItem.SetInteract(true);
                    });
                } else
                {
                    item.transform.DOLocalRotate(new Vector3(0f, 0f, angles[index]), 1.5f).SetEase(Ease.OutCubic);
                }

                image.DOColor(new Color(1f, 1f, 1f, 1f), 0.8f).SetEase(Ease.Linear);
                item.transform.DOScale(new Vector3(scales[i], scales[i], scales[i]), 1.5f).SetEase(Ease.OutCubic);

                yield return new WaitForSeconds(spawInternal);
            }
        }
    }

    public void HandleFlickedEvent(PQSpecialItem item)
    {
        if (hasTween)
        {
            return;
        }

        hasTween = true;
        // angles[4] - 360 is -349.1, and FastBeyond360 makes the item spin almost a full turn to
        // reach the back slot's angle instead of taking the short way.
        item.transform.DOLocalRotate(new Vector3(0, 0, angles[4] - 360), 1f, RotateMode.FastBeyond360).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            hasTween = false;

            Image image = item.GetComponent<Image>();
            // The sprite cycles through the whole array; e.g. with 7 sprites, successive flicks
            // show 5, 6, 0, 1.
            loadImageIndex++;
            if (loadImageIndex > sprites.Length - 1)
            {
                loadImageIndex = 0;
            }

            image.sprite = sprites[loadImageIndex];
        });
        item.transform.DOScale(new Vector3(scales[4], scales[4], scales[4]), 1f).SetEase(Ease.OutCubic);

        // The next item, cyclically, becomes the front. E.g. from front 0, item 1 takes slot 0 and
        // items 2, 3 and 4 fill slots 1 to 3, while the flicked item 0 takes slot 4.
        int tem = curShowItemIndex + 1;
        if (tem > 4)
        {
            tem = 0;
        }

        curShowItemIndex = tem;
        PQSpecialItem twoItem = _pqhwItems[curShowItemIndex];
        _pqhwItems[curShowItemIndex].transform.DOLocalRotate(new Vector3(0, 0, angles[0]), 1f).SetEase(Ease.OutCubic).OnComplete(()=>
        {
            // SetEffect does nothing while the item still holds an effect; it only restores the
            // link on an item whose flick cleared it.
            twoItem.SetEffect(this);
            twoItem.SetInteract(true);
        });
        twoItem.transform.DOScale(new Vector3(scales[0], scales[0], scales[0]), 1f).SetEase(Ease.OutCubic);
        for (int i = 1; i < 4; i++)
        {
            tem += 1;
            if (tem > 4)
            {
                tem = 0;
            }

            _pqhwItems[tem].transform.DOLocalRotate(new Vector3(0, 0, angles[i]), 1f).SetEase(Ease.OutCubic);
            _pqhwItems[tem].transform.DOScale(new Vector3(scales[i], scales[i], scales[i]), 1f).SetEase(Ease.OutCubic);
        }
    }

    public override void Dispose(int id)
    {
        if (effectObjs.ContainsKey(id))
        {
            effectObjs.Remove(id);
            effectNums--;
            // Only the front item's handlers are removed here.
            _pqhwItems[curShowItemIndex].CancelDestroy();

            if (effectNums <= 0)
            {
                // Clearing inited makes the next Load rebuild the item list and the tables.
                inited = false;
                string bundleFullName = string.Format("lordetra.{0}", bundleName);
                AssetBundleMgr._Instance.UnLoadBundle(bundleFullName);
            }
        }
    }
}
