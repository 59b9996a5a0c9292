using System;
using System.Reflection;

namespace HotFix_Project.Util
{
    public static class ReflexUtil
    {
        /// <summary>
        /// 获取属性值
        /// </summary>
        /// <param name="fieldName">属性名称</param>
        /// <param name="type">对象类型</param>
        /// <returns>静态属性的字符串值</returns>
        public static string GetModelValue(string fieldName, Type type)
        {
            try
            {
                // Only public static properties are found. A missing name leaves propertyInfo
                // null, and the next line throws. A non-string value fails the cast.
                PropertyInfo propertyInfo = type.GetProperty(fieldName, BindingFlags.Static | BindingFlags.Public);
                return (string)propertyInfo.GetValue(null);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 给属性设置值
        /// </summary>
        /// <param name="fieldName">属性名称</param>
        /// <param name="Value">值</param>
        /// <param name="type">对象类型</param>
        /// <returns>给对象设置值</returns>
        public static bool SetModelValue(string fieldName, string Value, Type type)
        {
            try
            {
                PropertyInfo propertyInfo = type.GetProperty(fieldName, BindingFlags.Static | BindingFlags.Public);
                // A missing property is skipped, and the method returns false. A property that is
                // not a string makes SetValue throw.
                if (propertyInfo != null) propertyInfo.SetValue(null, Value, null);
                return propertyInfo != null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
