// Stand-in for Odin Inspector (Sirenix.OdinInspector): the editor-only attributes the settings asset carries.
using System;
using System.Diagnostics;

namespace Sirenix.OdinInspector
{
    [Conditional("UNITY_EDITOR")]
    public class LabelTextAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped in this stub; Odin's LabelTextAttribute keeps it in its Text field.
        /// </summary>
        public LabelTextAttribute(string text) { }
    }

    [Conditional("UNITY_EDITOR")]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition) { }
    }

    [Conditional("UNITY_EDITOR")]
    public abstract class PropertyGroupAttribute : Attribute
    {
        public float Order;
        protected PropertyGroupAttribute(string groupId) { }
    }

    [Conditional("UNITY_EDITOR")]
    public class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        public FoldoutGroupAttribute(string groupName) : base(groupName) { }
    }

    [Conditional("UNITY_EDITOR")]
    public class TitleGroupAttribute : PropertyGroupAttribute
    {
        public TitleGroupAttribute(string title) : base(title) { }
    }
}
