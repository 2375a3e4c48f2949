using System;

namespace EvbeLia.EnumSupport
{
    /// <summary>
    /// 枚举辅助类
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 解析字符串为枚举值
        /// </summary>
        /// <typeparam name="TEnum">枚举类型</typeparam>
        /// <param name="value">字符串值</param>
        /// <param name="ignoreCase">是否忽略大小写</param>
        /// <returns>解析结果</returns>
        public static TEnum Parse<TEnum>(string value, bool ignoreCase)
        {
            // Invalid or undefined names throw instead of reaching the default branch; numeric
            // strings parse even when no member has that value.
            var e = Enum.Parse(typeof(TEnum), value, ignoreCase);
            if (e != null)
            {
                return (TEnum)e;
            }
            return default(TEnum);
        }
    }
}
