/*
 * Turns each tracked touch id into a cup marker with a ring of image and video items flung out
 * around it, taken from external folders or a profile list. Load creates a cup for a new id and
 * otherwise forwards to UpdateEffect. UpdateEffect moves the cup, lets the item ring trail through
 * a position history, and for negative ids turns a dial that picks a sub-menu once the angle holds
 * steady. Paddle button listeners swap which item set is shown, Dispose removes a cup with its
 * items and bundle load, and LateUpdate redraws a line from each item to its cup.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using LordeTra;

public class PQNormalCupEffect : PQNormalBaseEffect
{
    /// <summary>
    /// Upper bound on items spawned per cup; LoadImageFramwork also passes it to RandomList, which
    /// uses it to size the angular spacing.
    /// </summary>
    public int maxRandomItemNum = 8;
    /// <summary>
    /// Recent positions per cup, created lazily in Load; UpdateEffect uses the oldest one to place
    /// the item ring, so the ring trails the cup by storedPosNum updates.
    /// </summary>
    Dictionary<int, List<Vector2>> storedPos;
    /// <summary>
    /// Parent of a cup's items: stored under the cup id for plain cups, and under id * 10000 minus
    /// the sub-menu index for paddle cups, e.g. id -3 with sub-menu 2 gives -30002.
    /// </summary>
    Dictionary<int, RectTransform> pQRandomItemsParent = new Dictionary<int, RectTransform>();
    /// <summary>
    /// Items spawned for each cup id; LateUpdate draws lines for them and HasFulScreen checks them.
    /// </summary>
    Dictionary<int, List<PQMagicCup>> container = new Dictionary<int, List<PQMagicCup>>();
    public int storedPosNum = 30;
    /// <summary>
    /// Scratch buffer for ClacValue; its length matches the 30 angle samples kept per cup.
    /// </summary>
    float[] temp_sort = new float[30];
    /// <summary>
    /// Counts live NormalCup-type cups; the count picks the folder or profile entry for the next
    /// cup, so the first reads entry 0 and the second entry 1.
    /// </summary>
    int normalEffectNums = 0;
    /// <summary>
    /// Button sprites: index 0 marks an unselected sub-menu item, index 1 the selected one.
    /// </summary>
    public Sprite[] selectBtnSprotes;
    RectTransform transform_load;

    Canvas m_Canvas;
    public Canvas canvas
    {
        get
        {
            if (m_Canvas == null)
            {
                m_Canvas = GetComponentInParent<Canvas>();
            }
            return m_Canvas;
        }
    }

    void Awake()
    {
    }

    protected override void UpdateEffect(int id, Vector2 pos, float angle = 0)
    {
        // Multiplies the incoming angle by Rad2Deg and PI, i.e. by 180, so 0.5 becomes 90.
        angle = angle * Mathf.Rad2Deg * Mathf.PI;
        // Unknown ids are ignored, and a cup freezes in place while any of its items is full
        // screen.
        if (!effectObjs.ContainsKey(id) || HasFulScreen(id))
        {
            return;
        }
        effectObjs[id].rectTransform.anchoredPosition = pos;
        // Only the latest 30 angle samples are kept; ClacValue reads exactly 30.
        effectObjs[id].angle.Add(angle);
        if (effectObjs[id].angle.Count > 30)
        {
            effectObjs[id].angle.RemoveAt(0);
        }
        // The dial turns only for negative ids, after their items have loaded and while userClick
        // is set; ClacValue clears userClick before it invokes a button.
        if (id < 0 && effectObjs[id].loadFinish && effectObjs[id].userClick)
        {
            if (effectObjs[id].rotateTarget == null)
            {
                effectObjs[id].rotateTarget = (effectObjs[id].rectTransform).GetChild(4) as RectTransform;
            }
            // Rotation is applied as the change since the previous sample, and the running total
            // is kept modulo 360; C# % keeps the sign, so the total stays between -360 and 360.
            float _currentAngle = angle - effectObjs[id].tagRotateAgnle;
            effectObjs[id].transRotateAngle = (effectObjs[id].transRotateAngle + _currentAngle) % 360;
            effectObjs[id].rotateTarget.Rotate(new Vector3(0, 0, -_currentAngle));
            if (effectObjs[id].angle.Count >= 30)
            {
                // A choice is only attempted once a full window of 30 samples exists.
                ClacValue(id);
            }
            effectObjs[id].tagRotateAgnle = angle;
        }
        else
        {
            // Recorded even when the dial is not turning, so the next rotation starts from the
            // current angle instead of jumping.
            effectObjs[id].tagRotateAgnle = angle;
        }

        // The oldest position dropped beyond storedPosNum is where the items' parent (the
        // grandparent of the first item) is moved, so with 30 it follows the cup 30 updates late.
        storedPos[id].Add(pos);
        if (storedPos[id].Count > storedPosNum)
        {
            if (container.ContainsKey(id) && container[id].Count > 0)
            {
                var _parent = container[id][0].transform.parent.parent as RectTransform;
                _parent.anchoredPosition = storedPos[id][0];
            }
            storedPos[id].RemoveAt(0);
        }
    }

    public void ClacValue(int id)
    {
        int item2Index;
        for (int i = 0; i < 30; i++)
        {
            // Needs at least 30 samples; UpdateEffect only calls this once the list holds 30.
            temp_sort[i] = effectObjs[id].angle[i];
        }
        // Selection sort of the copy, so the spread is the last entry minus the first.
        for (int i = 0; i < 30; i++)
        {
            int min = i;
            for (int j = i + 1; j < 30; j++)
            {
                if (temp_sort[min] > temp_sort[j])
                {
                    min = j;
                }
            }
            if (min != i)
            {
                float t = temp_sort[min];
                temp_sort[min] = temp_sort[i];
                temp_sort[i] = t;
            }
        }
        // A spread under 5 means the angle held steady over the window; the dial total plus 45
        // then picks a quarter, e.g. total 100 gives 145 and item 1, total -100 gives -55 and item
        // 3.
        if ((temp_sort[29] - temp_sort[0]) < 5)
        {
            item2Index = GetMenuId((effectObjs[id].transRotateAngle + 45) % 360);
            // Only a change of choice fires the button, so a steady dial does not re-trigger the
            // same item on each update.
            if (item2Index != effectObjs[id].chooseItem)
            {
                effectObjs[id].chooseItem = item2Index;
                var _btns = (effectObjs[id].rectTransform).GetComponentsInChildren<UnityEngine.UI.Button>();
                // Cleared so the listener skips its click-driven snap, since the dial already sits
                // at this angle.
                effectObjs[id].userClick = false;
                _btns[item2Index].onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Maps an angle to one of four items by quarter; negative angles mirror their positive
    /// equivalent, so -45 and 315 both give item 3.
    /// </summary>
    int GetMenuId(float value)
    {
        int item2Index = 0;
        if (value <= 90 && value >= 0)
        {
            item2Index = 0;
        }
        else if (value <= 180 && value > 90)
        {
            item2Index = 1;
        }
        else if (value <= 270 && value > 180)
        {
            item2Index = 2;
        }
        else if (value <= 370 && value > 270)
        {
            item2Index = 3;
        }
        else if (value < 0 && value >= -90)
        {
            item2Index = 3;
        }
        else if (value < -90 && value >= -180)
        {
            item2Index = 2;
        }
        else if (value < -180 && value >= -270)
        {
            item2Index = 1;
        }
        else
        {
            item2Index = 0;
        }
        return item2Index;
    }

    protected bool HasFulScreen(int id)
    {
        // A cup without items is never full screen.
        if (!container.ContainsKey(id)) return false;
        foreach (var item in container[id])
        {
            if (item.IsFullScreen) return true;
        }
        return false;
    }

    public override void Load(int id, Vector3 pos, float angle = 0)
    {
        // The base call activates the component; the requested angle is not used there.
        base.Load(id, pos, 0);
        if (storedPos == null)
            storedPos = new Dictionary<int, List<Vector2>>();
        // A new id needs a free slot below maxEffectNums and an active parent, otherwise nothing
        // is created; known ids and ids turned away by the cap go to UpdateEffect, which ignores
        // ids it does not have.
        if (!effectObjs.ContainsKey(id) && (effectNums < maxEffectNums))
        {
            if (transform.parent.gameObject.activeSelf == true)
            {
                // The position list is created before LoadNormalCup, since UpdateEffect indexes
                // storedPos for every tracked id.
                storedPos.Add(id, new List<Vector2>());
                effectNums++;
                LoadNormalCup(id, pos, 0);
            }

        }
        else
        {
            UpdateEffect(id, pos, angle);
        }
    }

    /// <summary>
    /// Non-negative ids own their media parent under their own key. Negative ids store it under a
    /// derived key (id * 10000 minus the selected item), so the key is found from the id.
    /// </summary>
    public override void Dispose(int id)
    {
        if (effectObjs.ContainsKey(id))
        {
            // Each cup owns the material copy made in LoadNormalCup, so it is destroyed along with
            // the object.
            Destroy(effectObjs[id].rectTransform.GetComponent<Image>().material);
            DestroyImmediate(effectObjs[id].rectTransform.gameObject);
            effectObjs.Remove(id);
            storedPos.Remove(id);
            effectNums--;

            if (id >= 0)
            {
                DestroyImmediate(pQRandomItemsParent[id].gameObject);
                pQRandomItemsParent.Remove(id);
                container.Remove(id);
                normalEffectNums--;
            }
            else
            {
                if (container.ContainsKey(id))
                {
                    // Integer division truncates toward zero, so key -30002 divided by 10000 gives
                    // -3 and matches id -3; the key is then found again by its parent so it can be
                    // removed.
                    Transform _randomItem_Parent = pQRandomItemsParent.First(item => item.Key / 10000 == id).Value;
                    int tempKey = 0;
                    foreach (var item in pQRandomItemsParent)
                    {
                        if (item.Value == _randomItem_Parent)
                        {
                            tempKey = item.Key;
                            break;
                        }
                    }
                    DestroyImmediate(_randomItem_Parent.gameObject);
                    pQRandomItemsParent.Remove(tempKey);
                }
                container.Remove(id);
            }
            if (normalEffectNums < 0)
                normalEffectNums = 0;
            // Each cup loaded the shared asset bundle once; the last one also releases the load
            // of this component, so the bundle is unloaded when the last effect is gone.
            var bundleName = string.Format("lordetra.{0}", "pqnormalcupeffect");
            LordeTra.SingletonClass<AssetBundleMgr>._Instance.UnLoadBundle(bundleName);
            if (effectNums <= 0)
            {
                LordeTra.SingletonClass<AssetBundleMgr>._Instance.UnLoadBundle(bundleName);
            }
        }
    }

    void LoadNormalCup(int id, Vector3 pos, float angle = 0)
    {
        if (container == null)
        {
            container = new Dictionary<int, List<PQMagicCup>>();
        }
        if (pQRandomItemsParent == null)
        {
            pQRandomItemsParent = new Dictionary<int, RectTransform>();
        }
        LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadBundle("lordetra.pqnormalcupeffect");
        GameObject loadObj = null;
        // specialIndex -1 builds a plain cup; any other value builds the paddle variant with a
        // sub-menu.
        if (specialIndex == -1)
        {
            loadObj = LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadAssetFromBundle<GameObject>("lordetra.pqnormalcupeffect", "NormalCupPrefab");
        }
        else
        {
            loadObj = LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadAssetFromBundle<GameObject>("lordetra.pqnormalcupeffect", "NormalCupProPrefab");
        }
        var image = loadObj.GetComponent<Image>();
        // The prefab material is copied so each cup carries its own random hue in the x channel of
        // _HSVAAdjust without changing the others.
        var newMaterial = new Material(image.material);
        var newHSVAAdjust = new Vector4(UnityEngine.Random.Range(0f, 1f), 0f, 0f, 0f);
        newMaterial.SetVector("_HSVAAdjust", newHSVAAdjust);
        var newobj = Instantiate(loadObj, transform);
        newobj.GetComponent<Image>().material = newMaterial;
        (newobj.transform as RectTransform).anchoredPosition = pos;
        var randomItemsParent = LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadAssetFromBundle<GameObject>("lordetra.pqnormalcupeffect", "PQRandomItemsParent");
        // The items' parent is a sibling of the cup at the same start position, not its child, so
        // UpdateEffect can move it separately and let it trail.
        var tempNormalEffectParent = Instantiate(randomItemsParent, transform);
        RectTransform _transParent = tempNormalEffectParent.GetComponent<RectTransform>();
        _transParent.anchoredPosition = pos;
        transform_load = _transParent;
        TagTransInfo p = new TagTransInfo();
        p.rectTransform = newobj.transform as RectTransform;
        effectObjs.Add(id, p);
        if (specialIndex == -1)
        {
            pQRandomItemsParent.Add(id, _transParent);
            List<PQMagicCup> pQMagicCups = new List<PQMagicCup>();
            container.Add(id, pQMagicCups);
            // Only NormalCup advances the count; NormalCup_PQ reads a fixed folder regardless.
            if (effectType == PQNormalEffectMgr.NormalEffectType.NormalCup)
            {
                normalEffectNums++;
            }
            LoadImageFramwork(id, pos, normalEffectNums, pQMagicCups);
        }
        else
        {
            LoadPaddle(id, pos, specialIndex, _transParent);
        }


    }

    void LoadPaddle(int id, Vector2 pos, int index, RectTransform parent)
    {
        if (PQNormalEffectMgr._Instance.tagProConfigs == null || PQNormalEffectMgr._Instance.tagProConfigs.Count < 1) return;
        // specialIndex carries a 10000 offset, so 10002 reads config entry 2.
        index -= 10000;

        var btns = (effectObjs[id].rectTransform).GetComponentsInChildren<UnityEngine.UI.Button>();
        for (int i = 0; i < btns.Length; i++)
        {
            var _btn = btns[i];
            var _text = _btn.GetComponentInChildren<Text>();
            // The config's subMeun list needs at least as many entries as the cup has buttons.
            _text.text = PQNormalEffectMgr._Instance.tagProConfigs[index].subMeun[i];
            // Copied per iteration because the lambda would otherwise capture the single loop
            // variable and see its final value.
            int subMeunIndex = i;
            _btn.onClick.AddListener(delegate {

                if (effectObjs[id].rotateTarget == null)
                {
                    effectObjs[id].rotateTarget = (effectObjs[id].rectTransform).GetChild(4) as RectTransform;
                }
                // A real click snaps the dial to the button: item 1 sets the total to 90 and the
                // rotation to 315, and 90 plus 45 maps back to item 1 in ClacValue.
                if (effectObjs[id].userClick)
                {
                    Debug.Log("user click");
                    effectObjs[id].userClick = false;
                    effectObjs[id].transRotateAngle = 90 * subMeunIndex;
                    effectObjs[id].rotateTarget.localRotation = Quaternion.Euler(0, 0, 45 + 90 * (4 - subMeunIndex));
                    effectObjs[id].chooseItem = subMeunIndex;
                }

                // Re-armed after every click, including the ones ClacValue fires.
                effectObjs[id].userClick = true;

                // Combined key, e.g. id -3 with item 1 gives -30001.
                var _hashID = id * 10000 - subMeunIndex;
                // First selection: the parent is registered under the new key and that sub-menu's
                // items are loaded; loadFinish brackets the load, and UpdateEffect turns the dial
                // only while it is true.
                if (!container.ContainsKey(id))
                {
                    List<PQMagicCup> pQMagicCups = new List<PQMagicCup>();
                    container.Add(id, pQMagicCups);
                    pQRandomItemsParent.Add(_hashID, parent);
                    _btn.image.sprite = selectBtnSprotes[1];
                    effectObjs[id].loadFinish = false;
                    LoadImageFramwork(_hashID, pos, specialIndex + 1, pQMagicCups, subMeunIndex);
                    effectObjs[id].loadFinish = true;
                }
                else
                {
                    // Finds the key that currently holds this cup's parent, clears its items and
                    // drops it, so only one sub-menu's items exist at a time.
                    int tempKey = 0;
                    foreach (var item in pQRandomItemsParent)
                    {
                        if (item.Value == parent)
                        {
                            tempKey = item.Key;
                            break;
                        }
                    }
                    for (int j = pQRandomItemsParent[tempKey].childCount - 1; j >= 0; j--)
                    {
                        DestroyImmediate(pQRandomItemsParent[tempKey].GetChild(j).gameObject);
                    }
                    pQRandomItemsParent.Remove(tempKey);
                    container.Remove(id);
                    if (tempKey != _hashID)
                    {
                        // Recovers the previous item index from its key: id -3 and key -30001 give
                        // -30000 + 30001 = 1, which is used as a child index among the buttons'
                        // shared parent.
                        int _tempKey = id * 10000 - tempKey;
                        var _btn_temp = _btn.transform.parent.GetChild(_tempKey).GetComponent<Button>();
                        if (_btn_temp)
                        {
                            _btn_temp.image.sprite = selectBtnSprotes[0];
                        }
                        _btn.image.sprite = selectBtnSprotes[1];
                        List<PQMagicCup> pQMagicCups = new List<PQMagicCup>();
                        container.Add(id, pQMagicCups);
                        pQRandomItemsParent.Add(_hashID, parent);
                        effectObjs[id].loadFinish = false;
                        LoadImageFramwork(_hashID, pos, specialIndex + 1, pQMagicCups, subMeunIndex);
                        effectObjs[id].loadFinish = true;
                    }
                    else
                    {
                        // Clicking the selected item again deselects it and leaves the cup without
                        // items.
                        _btn.image.sprite = selectBtnSprotes[0];
                    }
                }
            });
        }
        // chooseItem -1 lets ClacValue treat any steady dial as a change; item 1 is then selected
        // at start, and since userClick starts true the dial snaps to it.
        effectObjs[id].chooseItem = -1;
        btns[1].onClick.Invoke();

    }

    void LoadImageFramwork(int id, Vector2 pos, int index, List<PQMagicCup> childT, int subMeun = -1)
    {
        FileInfo[] files = null;
        Dictionary<int, string> tempFilesDir = new Dictionary<int, string>();
        // Callers pass one more than the folder or profile number, so 1 reads entry 0.
        index--;
        // Sources in order: paddle cups read ExternalCup/<index>/<sub-menu>, NormalCup_PQ a fixed
        // folder, then a profile entry for index if HasProfile offers one, else
        // ExternalCup/<index>; a missing folder leaves files null and no items appear.
        if (specialIndex != -1)
        {
            DirectoryInfo _dbi = null;
            if (subMeun == -1)
            {
                _dbi = new DirectoryInfo(MediaPlayer.GetPath(MediaPlayer.FileLocation.RelativeToProjectFolder) + "/ExternalCup/" + index);

            }
            else
            {
                _dbi = new DirectoryInfo(MediaPlayer.GetPath(MediaPlayer.FileLocation.RelativeToProjectFolder) + "/ExternalCup/" + index + "/" + subMeun);
            }
            if (_dbi.Exists)
            {
                files = _dbi.GetFiles();
            }
        }
        else if (effectType == PQNormalEffectMgr.NormalEffectType.NormalCup_PQ)
        {
            DirectoryInfo root = new DirectoryInfo(MediaPlayer.GetPath(MediaPlayer.FileLocation.RelativeToProjectFolder) + "/ExternalCup/5001");
            if (root.Exists)
            {
                files = root.GetFiles();
            }
        }
        else if (PQNormalEffectMgr._Instance.HasProfile(out tempFilesDir) == true && tempFilesDir.ContainsKey(index))
        {
            // The last split part is dropped, so "a;b;" yields two files.
            string[] paths = tempFilesDir[index].Split(';');
            files = new FileInfo[paths.Length - 1];
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = new FileInfo(paths[i]);
            }
        }
        else
        {
            DirectoryInfo root = new DirectoryInfo(MediaPlayer.GetPath(MediaPlayer.FileLocation.RelativeToProjectFolder) + "/ExternalCup/" + index);
            if (root.Exists)
            {
                files = root.GetFiles();
            }
        }


        if (files != null)
        {
            // Spacing comes from the file count capped at maxRandomItemNum, not from media files
            // alone: 4 files including one text file give 90° steps and items at 0°, 90° and 180°.
            RandomList normalCupRandomList = new RandomList(files, maxRandomItemNum);
            var newObj = LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadAssetFromBundle<GameObject>("lordetra.pqnormalcupeffect", "NormalCupRandomPrefab");
            // The loop stops, rather than skips, at the first file that does not exist; j counts
            // spawned items up to maxRandomItemNum.
            for (int i = 0, j = 0; i < files.Length && (j < maxRandomItemNum) && files[i].Exists; i++)
            {
                var extName = Path.GetExtension(files[i].FullName);
                // The extension check is case-sensitive, so ".PNG" is skipped.
                if (extName == ".png" || extName == ".jpg" || extName == ".jpeg" || extName == ".mp4" || extName == ".avi")
                {
                    if (pQRandomItemsParent != null && pQRandomItemsParent.ContainsKey(id))
                    {
                        // Each item starts at the parent's centre with zero scale, then over 1.3
                        // seconds moves out to a radius alternating between 500 and 550 while
                        // growing to scale 2.
                        GameObject _generator = Instantiate(newObj, pQRandomItemsParent[id]);
                        (_generator.transform as RectTransform).anchoredPosition = Vector2.zero;
                        (_generator.transform as RectTransform).localScale = Vector3.zero;
                        PQMagicCup _pqMagicCup = _generator.GetComponentInChildren<PQMagicCup>();
                        float delta = normalCupRandomList.GetRandomInfo(j);
                        var maxendpos = j % 2 == 0 ? 500 : 550;
                        var endpos = new Vector2(maxendpos * Mathf.Cos(delta), maxendpos * Mathf.Sin(delta));
                        _pqMagicCup.TweenPos(endpos, 1.3f);
                        _pqMagicCup.LoadItem(files[i].FullName);
                        iTween.ScaleTo(_generator, iTween.Hash("scale", Vector3.one * 2, "time", 1.3f, "easetype", "linear"));
                        childT.Add(_pqMagicCup);
                        j++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after the frame's updates, so each line joins an item to its cup's current world
    /// position; destroyed items test false and are skipped.
    /// </summary>
    void LateUpdate()
    {
        foreach (var item in effectObjs)
        {
            if (container.ContainsKey(item.Key))
            {
                foreach (var magicCup in container[item.Key])
                {
                    if (magicCup)
                    {
                        magicCup.lineRenderer.SetPosition(0, magicCup.transform.position);
                        magicCup.lineRenderer.SetPosition(1, item.Value.rectTransform.position);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Angular spacing for a cup's items: delta is a full turn divided by the slot count, in
    /// radians, e.g. 8 slots give 45°.
    /// </summary>
    internal class RandomList
    {
        public List<FileInfo> fileInfos;
        List<int> indexs;
        public int Num;
        public float delta;

        public RandomList(FileInfo[] files, int maxNum)
        {
            fileInfos = new List<FileInfo>(); indexs = new List<int>();
            fileInfos.AddRange(files);
            Num = fileInfos.Count > maxNum ? maxNum : fileInfos.Count;
            for (int i = 0; i < Num; i++)
            {
                indexs.Add(i);
            }
            delta = 360f / Num * Mathf.Deg2Rad;
        }

        /// <summary>
        /// Draws a slot without repeating until all slots are used.
        /// </summary>
        public float GetRandomInfo(out string name)
        {
            int t = UnityEngine.Random.Range(0, indexs.Count);
            int temp = indexs[t];
            indexs.RemoveAt(t);

            name = fileInfos[temp].Name;
            return delta * temp;
        }
        public float GetRandomInfo(out string name, int index)
        {
            name = string.Format("{0}/{1}", fileInfos[index].Directory.Name, fileInfos[index].Name);
            return delta * index;
        }
        public float GetRandomInfo(int index)
        {
            return delta * index;
        }

    }
}
/// <summary>
/// Per-cup state shared by the positioning, dial and paddle code.
/// </summary>
public class TagTransInfo
{
    public RectTransform rectTransform;
    /// <summary>
    /// Angle of the previous sample, used to turn the dial by the difference.
    /// </summary>
    public float tagRotateAgnle = 0;
    public float transRotateAngle = 0;
    public int chooseItem = 0;
    public bool loadFinish = false;
    /// <summary>
    /// True until ClacValue picks an item; the click listener sets it back.
    /// </summary>
    public bool userClick = true;
    /// <summary>
    /// Child 4 of the cup, found lazily by UpdateEffect or the click listener.
    /// </summary>
    public RectTransform rotateTarget;
    public List<float> angle = new List<float>();
    public float max = 0;
    public float min = 0;
}
