using GameData.Domains;
using System.Collections.Generic;
using UnityEngine;

namespace TaiwuBeautyBase
{
    internal static class ArrayExt
    {
        /// <summary>
        /// Succeeds only when the array holds exactly one element; both empty and multiple matches
        /// return false with the default value.
        /// </summary>
        public static bool TryGetFirst<T>(this T[] arr, out T val)
        {
            if (arr.Length == 1)
            {
                val = arr[0];
                return true;
            }
            val = default(T);
            return false;
        }
    }

    internal static class StringExt
    {
        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);
    }

    internal static class RangeListExt
    {
        /// <summary>
        /// Takes the lowest free id from the first range and shrinks it, dropping the range once
        /// used up. Example: [5, length 2] yields 5 and leaves [6, length 1]. Throws when the list
        /// is empty.
        /// </summary>
        public static short PopNext(this List<RangeInt> list)
        {
            RangeInt first = list[0];
            // Ids are below short.MaxValue by construction in CollectAvailableElementIds, so the
            // cast cannot wrap.
            short val = (short)first.start;
            ++first.start;
            --first.length;
            list[0] = first;
            if (first.length < 1)
            {
                list.RemoveAt(0);
            }
            return val;
        }
    }
}
