// Stand-in for the maker's ExtLib library (namespace ExtLib.TypeExt), which no package registry
// serves: only the attribute look-ups that Core.BaseBroker calls, done by System.Reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ExtLib.TypeExt
{
    public static class TypeExtensions
    {
        /// <summary>The type's one attribute of kind T, or null when it has none.</summary>
        public static T GetAttribute<T>(this Type type, bool inherit) where T : Attribute
        {
            return type.GetCustomAttribute<T>(inherit);
        }

        /// <summary>Every attribute of kind T on the type; empty when it has none.</summary>
        public static IEnumerable<T> GetAttributes<T>(this Type type, bool inherit) where T : Attribute
        {
            return type.GetCustomAttributes<T>(inherit);
        }
    }
}
