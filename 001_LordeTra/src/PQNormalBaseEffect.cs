/*
 * Provides the shared base for the normal touch effects: a static factory loads a prefab from an
 * asset bundle and places a copy under the tagged effect canvas. The copy is returned hidden and
 * with an empty table of tracked ids. Callers then use Load to show it, and subclasses override
 * Load, UpdateEffect and Dispose to create, move and remove the object kept for each id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LordeTra;

public interface IPQNormalEffect
{
    void Load(int id, Vector3 pos, float angle = 0);
    void Dispose(int id);
    void Switch();
}

public abstract class PQNormalBaseEffect : MonoBehaviour, IPQNormalEffect
{
    protected PQNormalEffectMgr.NormalEffectType effectType;
    protected int effectNums = 0;
    /// <summary>
    /// PQNormalCupEffect.Load stops admitting new ids once effectNums reaches this cap.
    /// </summary>
    public const int maxEffectNums = 6;
    public virtual PQNormalEffectMgr.NormalEffectType NormalEffectType { get { return effectType; } }

    public int specialIndex = -1;

    public int EffectNums { get { return effectNums; } }

    protected static Transform root;
    public static Transform EffectCanvans
    {
        get
        {
            // Unity's null test is also true for a destroyed transform, so the canvas is looked up
            // again after it is gone; if nothing carries the tag, the lookup yields null and
            // reading its transform throws.
            if (root == null)
            {
                root = GameObject.FindGameObjectWithTag("EffectCanvas").transform;
            }
            return root;
        }
    }
    ///<summary>
    /// 清除特效对象
    ///</summary>
    public virtual void Dispose(int id)
    {

    }

    /// <summary>
    /// Maps each caller-supplied id to the transform and rotation state of its effect object.
    /// </summary>
    protected Dictionary<int, TagTransInfo> effectObjs = new Dictionary<int, TagTransInfo>();


    ///<summary>
    /// 当前存在的key的数组
    ///</summary>
    public int[] exsitsId { get { return effectObjs.Keys.ToArray(); } }

    ///<summary>
    /// 是否存在id
    ///</summary>
    public bool HasEffectId(int id)
    {
        if (effectObjs == null || !effectObjs.ContainsKey(id))
        {
            return false;
        }
        return true;
    }

    ///<summary>
    /// 更新特效的位置
    ///</summary>
    protected virtual void UpdateEffect(int id, Vector2 pos, float angle)
    {

    }

    ///<summary>
    /// 加载特效
    ///</summary>
    public virtual void Load(int id, Vector3 pos, float angle = 0)
    {
        // Effects come out of GetOneEffect inactive, so the first Load is what makes one visible.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    ///<summary>
    /// 开关特效
    ///</summary>
    public virtual void Switch()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }

    ///<summary>
    /// 加载一个特效资源
    ///</summary>
    public static PQNormalBaseEffect GetOneEffect(PQNormalEffectMgr.NormalEffectType normalEffectType)
    {
        // Both cup types use the same prefab; only the stored effectType differs, and
        // PQNormalCupEffect uses it to choose which media folder to read.
        if ((normalEffectType == PQNormalEffectMgr.NormalEffectType.NormalCup) || (normalEffectType == PQNormalEffectMgr.NormalEffectType.NormalCup_PQ))
        {
            var bundleName = string.Format("lordetra.{0}", "pqnormalcupeffect");
            LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadBundle(bundleName);
            var _go = LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadAssetFromBundle<GameObject>(bundleName, "NormalCup");
            var _newObj = Instantiate(_go, EffectCanvans);
            // Kept inactive so nothing shows until Load is called.
            _newObj.SetActive(false);
            // The prefab must carry a PQNormalBaseEffect subclass on its root; otherwise this is
            // null and the next line throws.
            var _result = _newObj.GetComponent<PQNormalBaseEffect>();
            _result.effectType = normalEffectType;
            _result.effectObjs = new Dictionary<int, TagTransInfo>();
            return _result;
        }
        else if (normalEffectType == PQNormalEffectMgr.NormalEffectType.PQ_SJ)
        {
            var bundleName = string.Format("lordetra.{0}", "pqsjeffect");
            LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadBundle(bundleName);
            var _go = LordeTra.SingletonClass<AssetBundleMgr>._Instance.LoadAssetFromBundle<GameObject>(bundleName, "PQSJEffect");
            var _newObj = Instantiate(_go, EffectCanvans);
            _newObj.SetActive(false);
            var _result = _newObj.GetComponent<PQNormalBaseEffect>();
            _result.effectType = normalEffectType;
            _result.effectObjs = new Dictionary<int, TagTransInfo>();
            return _result;
        }
        else
            return null;
    }
}
