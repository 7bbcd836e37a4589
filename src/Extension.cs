using GameData.Domains;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaiwuBeautyBase
{
    internal static class ArrayExt
    {
        /// <summary>
        /// Succeeds only when the array holds exactly one element; both empty and multiple matches
        /// return false with the default value.
        /// </summary>
        public static bool TryGetSingle<T>(this T[] arr, out T val)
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

        /// <summary>
        /// Takes the lowest id that is free in every list out of each of them. Example: [3, length 2]
        /// and [4, length 5] yield 4. Throws when no id is free in all of them.
        /// </summary>
        public static short PopCommon(this List<List<RangeInt>> lists)
        {
            short val = (short)lists[0].SelectMany(range => Enumerable.Range(range.start, range.length))
                .First(id => lists.All(list => list.Exists(range => range.start <= id && id < range.start + range.length)));
            lists.ForEach(list => list.Reserve(val));
            return val;
        }

        /// <summary>
        /// Takes the given id out of its free range, splitting the range around it; an id that is not
        /// free is left alone. Example: reserving 4 in [3, length 3] leaves [3, length 1] and [5, length 1].
        /// </summary>
        public static void Reserve(this List<RangeInt> list, short id)
        {
            int index = list.FindIndex(range => range.start <= id && id < range.start + range.length);
            if (index < 0)
            {
                return;
            }
            RangeInt range = list[index];
            list[index] = new RangeInt(id + 1, range.start + range.length - id - 1);
            list.Insert(index, new RangeInt(range.start, id - range.start));
            list.RemoveAll(item => item.length < 1);
        }
    }
}
