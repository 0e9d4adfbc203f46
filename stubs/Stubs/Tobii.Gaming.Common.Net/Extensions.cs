// Stand-in for the maker's library Tobii.Gaming.Common.Net: its extension methods.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Tobii.Gaming.Common.Net.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsNotNull(this object value) => value != null;

        public static bool IsNotNullAndNotEmpty(this string value) => !string.IsNullOrEmpty(value);

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNotNullAndNotWhitespace(this string value) => !string.IsNullOrWhiteSpace(value);

        public static bool Contains(this string value, string part, StringComparison comparison)
            => value.IndexOf(part, comparison) >= 0;

        /// <summary>
        /// The value of the assembly's Guid attribute.
        /// </summary>
        public static string GetAssemblyGuid(this Assembly assembly)
            => assembly.GetCustomAttribute<GuidAttribute>().Value;
    }
}
