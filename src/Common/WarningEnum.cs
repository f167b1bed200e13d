/*
 * Defines warning levels, each with a display text in its Description attribute. Normal is 0 and
 * None is -1.
 */
using System.ComponentModel;

namespace VisibilityWPF.Common
{
    public enum WarningEnum
    {
        [Description("无")]
        None = -1,
        [Description("一级")]
        First = 1,
        [Description("二级")]
        Second = 2,
        [Description("三级")]
        Third = 3,
        [Description("高温")]
        HighTemp = 4,
        [Description("正常")]
        Normal = 0
    }

}
