/*
 * Provides dictionaries that Unity can load from serialized parallel key and value lists. After
 * deserialization each one is rebuilt from those lists, and the Texture2D variant can instead key
 * its values by list position.
 */
using System.Collections.Generic;

using System;
using UnityEngine;
namespace LordeTra.Phone
{
    [Serializable]
    public class PQSerializeDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        //保存键
        [SerializeField]
        protected List<TKey> keys;

        //保存值
        [SerializeField]
        protected List<TValue> values;
        /// <summary>
        /// Nothing is copied from the dictionary into keys and values here, so only what the lists
        /// already hold is serialized.
        /// </summary>
        public void OnBeforeSerialize()
        {

        }

        public virtual void OnAfterDeserialize()
        {
            this.Clear();

            // Pairs beyond the shorter list are dropped. A repeated key keeps the later value,
            // because the indexer overwrites.
            int count = Math.Min(keys.Count, values.Count);
            for (int i = 0; i < count; ++i)
            {
                this[keys[i]] = values[i];
            }
        }
    }


    [Serializable]
    public class PQIntTex2DDictionary : PQSerializeDictionary<int,Texture2D>
    {
        /// <summary>
        /// 是否使用索引
        /// </summary>
        public bool useIndex = false;
        /// <summary>
        /// 重写添加方法
        /// </summary>
        public override void OnAfterDeserialize()
        {
            this.Clear();

            // With useIndex the keys list is ignored: values [a, b, c] become keys 0, 1 and 2.
            // Because Clear ran first, Add cannot meet a duplicate.
            int count = useIndex ? values.Count : Math.Min(keys.Count, values.Count);
            if (useIndex)
            {
                for (int i = 0; i < count; i++)
                {
                    this.Add(i, values[i]);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    this[keys[i]] = values[i];
                }
            }
        }
    }
}
