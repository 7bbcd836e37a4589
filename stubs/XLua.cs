// Stand-in for XLua, the game's Lua binding: a Lua state and its tables, handed on to NLua,
// which runs real Lua.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace XLua
{
    public class LuaEnv
    {
        private readonly NLua.Lua _lua = new();

        /// <summary>Runs a chunk and returns every value that it returns, a table wrapped as LuaTable.</summary>
        public object[] DoString(string chunk) =>
            _lua.DoString(chunk).Select(value => value is NLua.LuaTable table ? new LuaTable(table) : value).ToArray();
    }

    public class LuaTable
    {
        private readonly NLua.LuaTable _table;

        internal LuaTable(NLua.LuaTable table) => _table = table;

        public void Get<TKey, TValue>(TKey key, out TValue value) => value = Get<TKey, TValue>(key);

        public TValue Get<TValue>(string key) => Get<string, TValue>(key);

        public TValue Get<TKey, TValue>(TKey key) => (TValue)Convert(_table[key], typeof(TValue));

        public bool ContainsKey<TKey>(TKey key) => _table[key] != null;

        /// <summary>The keys of the type asked for: strings for string, numbers for a number type.</summary>
        public IEnumerable<T> GetKeys<T>() =>
            _table.Keys.Cast<object>().Where(key => key is string == (typeof(T) == typeof(string))).Select(key => (T)Convert(key, typeof(T)));

        /// <summary>A number to the number type asked for, a table to LuaTable or List (its entries 1..n), nil to the default.</summary>
        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (value is NLua.LuaTable table)
            {
                if (type == typeof(LuaTable))
                {
                    return new LuaTable(table);
                }
                var list = (IList)Activator.CreateInstance(type);
                var itemType = type.GetGenericArguments()[0];
                for (long i = 1; table[i] != null; i++)
                {
                    list.Add(Convert(table[i], itemType));
                }
                return list;
            }
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }
    }
}
