/*
 * Extension method that returns the text of an enum value's Description attribute, or the value's
 * ToString name when no attribute is found.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace VisibilityWPF.Common
{
    /// <summary>
    /// 枚举描述助手
    /// </summary>
    internal static class EnumHelper
    {

        /// <summary>
        /// 得到枚举的描述，没有返回枚举本身
        /// </summary>
        /// <param name="en">枚举值</param>
        /// <returns></returns>
        public static string GetEnumDesc(this Enum en)
        {
            // A value that matches no named member, such as an undefined number 7, has ToString
            // "7", finds no member and returns "7".
            var members = en.GetType().GetMember(en.ToString());
            if (members == null || members.Length == 0)
            {
                return en.ToString();
            }
            if (members[0].GetCustomAttribute(typeof(DescriptionAttribute), false) is DescriptionAttribute description)
            {
                return description.Description;
            }
            return en.ToString();
        }
    }
}
