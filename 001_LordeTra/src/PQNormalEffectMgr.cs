/*
 * Keeps a queue of live effect objects, at most one per NormalEffectType, and tracks which one is
 * current. LoadEffect reuses or creates the effect of the requested type and switches away from
 * the previous current one. RemoveEffect disposes ids from the tail and destroys effects that run
 * empty. Init reads TagPro.xml from streaming assets into tagProConfigs. A separate part keeps
 * lists of file paths for each int key in PlayerPrefs, as JSON under PQNormalCupFiles. HasProfile
 * first wipes that store when the saved profile version differs, then drops paths whose files no
 * longer exist.
 */
using LordeTra;
using System.Collections.Generic;
using UnityEngine;
using Mono.Xml;
using System.Security;
using System.IO;

public class PQNormalEffectMgr : SingletonClass<PQNormalEffectMgr>
{
    public string externalPath;
    public enum NormalEffectType
    {
        /// <summary>
        /// 社交模式大厅纸杯
        /// </summary>
        NormalCup,

        /// <summary>
        /// 纸杯
        /// </summary>
        NormalCup_PQ,

        /// <summary>
        /// 隔空图片展
        /// </summary>
        PQ_SJ,
    }

    /// <summary>
    /// One parsed element of TagPro.xml: a numeric id, a display name and the subMeun attribute
    /// split on '|' into entries.
    /// </summary>
    public struct TagProConfig
    {
        public int id;
        public string name;
        public string[] subMeun;
    }

    // 当前的普通特效
    PQNormalBaseEffect curNormalEffect;

    private string xml_path;
    private SecurityParser xml_config; 
    private SecurityElement xml_root;

    /// <summary>
    /// Keyed by TagProConfig.id; filled once by Init, and stays null if the XML could not be
    /// parsed.
    /// </summary>
    public Dictionary<int, TagProConfig> tagProConfigs;

    // 特效队列
    private List<PQNormalBaseEffect> effectsQueue = new List<PQNormalBaseEffect>();
    public int maxShowItems = 8;

    public void Init()
    {
        InitNormalCupTagProXml();
    }

    void InitNormalCupTagProXml()
    {
        // xml_config doubles as the loaded flag, so only the first call reads the file; it is set
        // before the parse check, so after a parse failure later calls do not retry.
        if (xml_config == null)
        {
            xml_config = new SecurityParser();
            xml_path = Application.streamingAssetsPath + "/TagPro.xml";
            xml_config.LoadXml(File.ReadAllText(xml_path));
            xml_root = xml_config.ToXml();

            if (xml_root == null)
            {
                Debug.LogError("配置文件读取出错,请检查： " + xml_path);
                return;
            }

            tagProConfigs = new Dictionary<int, TagProConfig>();
            foreach (SecurityElement item in xml_root.Children)
            {
                TagProConfig tagPro;
                tagPro = new TagProConfig();
                // An id that does not parse becomes 0. Two elements with the same id make
                // Dictionary.Add throw. A missing subMeun attribute makes Attribute return null,
                // so Split throws.
                int.TryParse(item.Attribute("id"), out tagPro.id);
                tagPro.name = item.Attribute("name");
                tagPro.subMeun = item.Attribute("subMeun").Split('|');
                tagProConfigs.Add(tagPro.id, tagPro);
            }
        }
    }

    /// <summary>
    /// 添加一个特效
    /// </summary>
    /// <param name="normalEffectType">要加载的特效类型</param>
    /// <param name="id">加载的特效唯一ID</param>
    /// <param name="pos">定位的位置</param>
    /// <param name="_specialIndex">特效的位置</param>
    /// <param name="angle">旋转角度（无用）</param>
    public void LoadEffect(
        NormalEffectType normalEffectType,
        int id,
        Vector3 pos,
        int _specialIndex = -1,
        float angle = 0f)
    {
        // A request for a different type switches the current effect before the new one is looked
        // up or created; a request for the same type skips this.
        if (curNormalEffect != null && curNormalEffect.NormalEffectType != normalEffectType)
        {
            curNormalEffect.Switch();
        }

        // Reuse path: an effect of this type already in the queue becomes current and receives the
        // load, so the queue never gains a second effect of one type.
        foreach (var item in effectsQueue)
        {
            if (item.NormalEffectType == normalEffectType)
            {
                if (curNormalEffect != item)
                {
                    curNormalEffect = item;
                }

                if (_specialIndex != -1)
                {
                    // specialIndex is stored offset by 10000, or -1 when none is given; e.g.
                    // _specialIndex 3 is stored as 10003.
                    if (item.specialIndex - 10000 != _specialIndex)
                    {
                        item.specialIndex = 10000 + _specialIndex;
                    }
                }
                else
                {
                    item.specialIndex = -1;
                }

                item.Load(id, pos, angle);


                return;
            }
        }

        // The effect canvas is pushed only when a new effect object is created; RemoveEffect pops
        // it once the queue empties.
        OceanMainCamera._instace.PushCanves(OceanMainCamera.CanvasType.EffectCanvas);

        PQNormalBaseEffect effect = PQNormalBaseEffect.GetOneEffect(normalEffectType);
        if (_specialIndex != -1)
        {
            effect.specialIndex = 10000 + _specialIndex;
        }
        else
        {
            effect.specialIndex = -1;
        }

        effect.Load(id, pos, angle);
        curNormalEffect = effect;
        effectsQueue.Add(effect);
    }


    /// <summary>
    /// Checks every queued effect, not just the current one.
    /// </summary>
    public bool HasEffectId(int id)
    {
        for (int i = 0; i < effectsQueue.Count; i++)
        {
            if (effectsQueue[i].HasEffectId(id))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True while any effect object is still queued, even if it is not current.
    /// </summary>
    public bool hasNormalEffect
    {
        get
        {
            return effectsQueue.Count != 0;
        }
    }

    /// <summary>
    /// 移除一个特效 特效队列 从尾部开始
    /// </summary>
    public void RemoveEffect(int id)
    {
        // Walks from the tail so RemoveAt(i) never shifts an entry not yet visited; an id held by
        // several effects is removed from each of them.
        int lastIndex = effectsQueue.Count - 1;

        for (int i = lastIndex; i >= 0; i--)
        {
            if (effectsQueue[i].HasEffectId(id))
            {
                // 先移除数据
                effectsQueue[i].Dispose(id);

                // 切换特效播放
                if (curNormalEffect == effectsQueue[i] && i > 0 && curNormalEffect.EffectNums <= 0)
                {
                    // Taken only when the emptied effect was current and has a predecessor: the
                    // previous effect in the queue is switched and becomes current.
                    curNormalEffect = null;
                    effectsQueue[i - 1].Switch();
                    curNormalEffect = effectsQueue[i - 1];
                }

                Debug.Log("移除纸杯特效： " + id + "effect num: " + effectsQueue[i].EffectNums);
                // 最后一个播放完毕 删除并移除
                if (effectsQueue[i].EffectNums <= 0)
                {
                    // The GameObject is destroyed and dropped from the queue only once its
                    // EffectNums reaches zero; an effect still holding other ids stays.
                    Object.Destroy(effectsQueue[i].gameObject);
                    effectsQueue.RemoveAt(i);
                }

                if (effectsQueue.Count == 0)
                {
                    OceanMainCamera._instace.PopCanvas(OceanMainCamera.CanvasType.EffectCanvas);
                }
            }
        }
    }

    private int currentProfileVersion
    {
        get
        {
            // 用来检查配置文件中类型是否改变重新来写入文件的，当然修改下面的值。
            return 1;
        }
    }

    #region Public Method

    public bool HasProfile(out Dictionary<int, string> fileInfos)
    {
        // Runs first so that a store written under another profile version is wiped before it is
        // read.
        CheckCurrentProfileVersion();

        string json = PlayerPrefs.GetString("PQNormalCupFiles");
        if (string.IsNullOrEmpty(json))
        {
            fileInfos = null;
            return false;
        }
        else
        {
            // The stored map is read and its key deleted, then rebuilt through AddProfilePath with
            // only those paths whose files still exist.
            var temFileInfos = JsonUtility.FromJson<Serialization<int, string>>(json).ToDictionary();
            PlayerPrefs.DeleteKey("PQNormalCupFiles");
            PlayerPrefs.Save();

            foreach (var keyValue in temFileInfos)
            {
                string[] paths = temFileInfos[keyValue.Key].Split(';');
                // Stops at Length - 1 because every path ends with ';', so the last split entry is
                // empty; e.g. "a;b;" splits into a, b and an empty string.
                for (int i = 0; i < paths.Length - 1; i++)
                {
                    if (File.Exists(paths[i]))
                    {
                        AddProfilePath(paths[i], keyValue.Key);
                    }
                }
            }

            // Re-read after pruning; if no path survived, nothing was written back, and the method
            // reports no profile.
            json = PlayerPrefs.GetString("PQNormalCupFiles");
            if (string.IsNullOrEmpty(json))
            {
                fileInfos = null;
                return false;
            }
            fileInfos = JsonUtility.FromJson<Serialization<int, string>>(json).ToDictionary();
            return true;
        }
    }

    #endregion

    /// <summary>
    /// 移除使用过的文件
    /// </summary>
    public void DeleteProfilePath(string path, int key)
    {
        string json = PlayerPrefs.GetString("PQNormalCupFiles");
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        Dictionary<int, string> fileInfos = JsonUtility.FromJson<Serialization<int, string>>(json).ToDictionary();
        if (fileInfos.ContainsKey(key))
        {
            string[] paths = fileInfos[key].Split(';');
            int nextPathIndex = 0;
            for (int i = 0; i < paths.Length; i++)
            {
                // Only the first matching path is removed. A key whose last path is removed is
                // dropped, so HasProfileKey no longer reports it.
                if (string.Compare(path, paths[i]) == 0)
                {
                    // nextPathIndex is the offset of paths[i] in the joined string, and removing
                    // path.Length + 1 characters drops the path together with its ';'. E.g.
                    // removing "bb" from "a;bb;" uses offset 2 and three characters, leaving "a;".
                    fileInfos[key] = fileInfos[key].Remove(nextPathIndex, path.Length + 1);
                    if (fileInfos[key].Length == 0)
                    {
                        fileInfos.Remove(key);
                    }
                    PlayerPrefs.SetString("PQNormalCupFiles", JsonUtility.ToJson(new Serialization<int, string>(fileInfos)));
                    break;
                }

                nextPathIndex += paths[i].Length + 1;
            }
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// 保存用户上传的文件
    /// </summary>
    public void AddProfilePath(string path, int key)
    {
        string json = PlayerPrefs.GetString("PQNormalCupFiles");
        if (string.IsNullOrEmpty(json))
        {
            Dictionary<int, string> fileInfos = new Dictionary<int, string>();
            // Each path is stored followed by ';', which HasProfile and DeleteProfilePath rely on
            // when they split the list.
            fileInfos.Add(key, path + ";");

            PlayerPrefs.SetString("PQNormalCupFiles", JsonUtility.ToJson(new Serialization<int, string>(fileInfos)));
        }
        else
        {
            Dictionary<int, string> fileInfos = JsonUtility.FromJson<Serialization<int, string>>(json).ToDictionary();
            if (fileInfos.ContainsKey(key))
            {
                // Appends without checking for duplicates, so adding the same path twice stores it
                // twice.
                fileInfos[key] = fileInfos[key] + path + ";";
                PlayerPrefs.SetString("PQNormalCupFiles", JsonUtility.ToJson(new Serialization<int, string>(fileInfos)));
            }
            else
            {
                fileInfos.Add(key, path + ";");
                PlayerPrefs.SetString("PQNormalCupFiles", JsonUtility.ToJson(new Serialization<int, string>(fileInfos)));
            }
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// 是否存在这种类型的文件
    /// </summary>
    public bool HasProfileKey(int key)
    {
        // Reports only whether the key is stored; it does not check that any listed file still
        // exists.
        string json = PlayerPrefs.GetString("PQNormalCupFiles");
        bool hasKey = false;
        if (!string.IsNullOrEmpty(json))
        {
            Dictionary<int, string> temFileInfos = JsonUtility.FromJson<Serialization<int, string>>(json).ToDictionary();
            if (temFileInfos.ContainsKey(key))
            {
                hasKey = true;
            }
        }

        return hasKey;
    }

    /// <summary>
    /// 检查当前配置文件的版本和当前的版本是否对应
    /// </summary>
    void CheckCurrentProfileVersion()
    {
        // A missing entry reads as -1, which never equals currentProfileVersion, so the first run
        // clears PQNormalCupFiles and records the version.
        int version = PlayerPrefs.GetInt("CurrentProfileVersion", -1);

        if (version != currentProfileVersion)
        {
            PlayerPrefs.DeleteKey("PQNormalCupFiles");
            PlayerPrefs.SetInt("CurrentProfileVersion", currentProfileVersion);
            PlayerPrefs.Save();
        }
    }
}
