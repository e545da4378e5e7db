/*
 * Holds per-project settings as a ScriptableObject asset: Android plugin and phone mode switches,
 * plus an Android version number and project type that the inspector shows only while the Android
 * switch is on.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace LordeTra
{
    public class PQSetting : ScriptableObject
    {

        [Tooltip("启用当前项目的安卓插件"),LabelText("是否适用安卓")]
        public bool useForAndroid=false;

        [Tooltip("启用phone模式"), LabelText("是否适用phone模式")]
        public bool phoneMode=false;

        [LabelText("安卓版本号"), ShowIf("useForAndroid"), FoldoutGroup("安卓插件版本"), TitleGroup("安卓插件版本/版本号")]
        public int android_version = 300;

        [LabelText("选择需要执行的项目"), ShowIf("useForAndroid"),Space(50.0f), TitleGroup("安卓插件版本",Order=1)]
        public LordeTra.ToyType androidToyType= ToyType.OeParkV3;

        public PQSetting()
        {
            
        }
    }
}
