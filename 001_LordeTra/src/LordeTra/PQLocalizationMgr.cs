using System.Collections.Generic;
using System.IO;
using System.Security;
using Mono.Xml;
using UnityEngine;

namespace LordeTra
{
    /// <summary>
    /// Loads localised texts from StreamingAssets once, keyed by language and then by source text.
    /// </summary>
    public class PQLocalizationMgr : SingletonClass<PQLocalizationMgr>
    {
        private SecurityParser xml_config;
        private SecurityElement xml_root;
        private string xml_path;
        private Dictionary<LocalizationType, Dictionary<string, string>> all_localization;
        private LocalizationType m_localizationType = LocalizationType.EN;

        public LocalizationType localizationType
        {
            get
            {
                return m_localizationType;
            }
        }

        public void InitLocalization()
        {
            // A root already set means the texts were read and parsed; later calls do nothing.
            if (xml_root != null)
            {
                return;
            }
            all_localization = new Dictionary<LocalizationType, Dictionary<string, string>>();
            xml_config = new SecurityParser();
            xml_path = Application.streamingAssetsPath + "/LocalizationConfig.xml";
#if UNITY_ANDROID && !UNITY_EDITOR
            // On Android the streaming assets lie inside the packed archive, out of File's reach.
            WWW www = new WWW(xml_path);
            while (!www.isDone) { }
            xml_config.LoadXml(www.text);
#else
            xml_config.LoadXml(File.ReadAllText(xml_path));
#endif
            xml_root = xml_config.ToXml();
            InitKeysCollection();
        }

        private void InitKeysCollection()
        {
            if (xml_root == null)
            {
                Debug.LogError("配置文件读取出错,请检查： " + xml_path);
                return;
            }
            // Any language value other than "en" maps to CH, and a second such entry makes Add
            // throw.
            foreach (SecurityElement languageNode in xml_root.Children)
            {
                string language = (string)languageNode.Attributes["value"];
                Dictionary<string, string> texts = new Dictionary<string, string>();
                Debug.Log("添加配置文件为:" + language);
                foreach (SecurityElement textNode in languageNode.Children)
                {
                    // Duplicate keys in one language throw here.
                    texts.Add((string)textNode.Attributes["key"], (string)textNode.Attributes["value"]);
                }
                all_localization.Add(GetLocalizationTypeByStr(language), texts);
            }
        }

        private LocalizationType GetLocalizationTypeByStr(string str)
        {
            if (str == "en")
            {
                return LocalizationType.EN;
            }
            return LocalizationType.CH;
        }

        /// <summary>
        /// CH, and languages that were not loaded, return the key itself, so keys are the Chinese
        /// source strings. Missing or empty translations log an error and fall back to the key.
        /// </summary>
        public string GetText(string textKey)
        {
            if (m_localizationType != LocalizationType.CH && all_localization.ContainsKey(m_localizationType))
            {
                string text;
                all_localization[m_localizationType].TryGetValue(textKey, out text);
                if (string.IsNullOrEmpty(text))
                {
                    Debug.LogError(string.Format("为配置{0}语言环境下的{1}", m_localizationType, textKey));
                    text = textKey;
                }
                return text;
            }
            return textKey;
        }
    }
}
