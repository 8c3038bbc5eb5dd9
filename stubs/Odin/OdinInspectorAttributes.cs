// Stand-in for the Odin Inspector attributes: editor-only markings that keep their arguments and draw nothing.
using System;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small = 0, Medium = 22, Large = 31, Gigantic = 62 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class FoldoutGroupAttribute : Attribute
    {
        public string GroupName;
        public bool Expanded;
        public FoldoutGroupAttribute(string groupName) { GroupName = groupName; }
        public FoldoutGroupAttribute(string groupName, bool expanded) { GroupName = groupName; Expanded = expanded; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TabGroupAttribute : Attribute
    {
        public string TabName;
        public TabGroupAttribute(string tab) { TabName = tab; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ButtonAttribute : Attribute
    {
        public string Name;
        public ButtonSizes Size;
        public bool Expanded;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
        public ButtonAttribute(string name, ButtonSizes size) { Name = name; Size = size; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ValueDropdownAttribute : Attribute
    {
        public string ValuesGetter;
        public bool IsUniqueList;
        public int DropdownWidth;
        public ValueDropdownAttribute(string valuesGetter) { ValuesGetter = valuesGetter; }
    }

    /// <summary>
    /// Takes only the title here; Odin's TitleAttribute also takes a subtitle, alignment, line and
    /// bold settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class TitleAttribute : Attribute
    {
        public string Title;
        public TitleAttribute(string title) { Title = title; }
    }

    /// <summary>
    /// Takes no arguments here; Odin's PropertySpaceAttribute also takes the space before and after
    /// the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PropertySpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class DisableInPlayModeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class DisableInPrefabsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class HideMonoScriptAttribute : Attribute { }
}
