/*
 * Reads package definitions from a mod's Config.lua into read-only objects. The Lua file must
 * return one table whose integer keys each hold one package entry. PackageConfig.LoadFrom checks
 * the required fields, reads the cloth-only fields for Cloth entries and yields one PackageConfig
 * per entry, with ClothingAttrConfig holding the item name, icon and description. Nothing is read
 * or checked until the returned sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XLua;

namespace TaiwuBeautyBase
{
    internal class ClothingAttrConfig
    {
        public readonly string Name;
        public readonly string Icon;
        public readonly string Desc;
        private ClothingAttrConfig(string name, string icon, string desc)
        {
            Name = name;
            Icon = icon;
            Desc = desc;
        }

        /// <summary>
        /// Used only for Cloth entries; its three strings become the clothing item's name, icon and
        /// description.
        /// </summary>
        public static ClothingAttrConfig LoadFrom(LuaTable table)
        {
            string name, icon, desc;
            table.Get("Name", out name);
            table.Get("Icon", out icon);
            table.Get("Desc", out desc);
            return new ClothingAttrConfig(name, icon, desc);
        }
    }

    internal class PackageConfig
    {
        public readonly EAvatarElementsType Type;
        /// <summary>
        /// Avatar group ids the element is added to, with at least one entry as checked in
        /// LoadFrom.
        /// </summary>
        public readonly byte[] Group;
        /// <summary>
        /// Exactly two values, x then y, checked in LoadFrom.
        /// </summary>
        public readonly float[] Offset;
        public readonly short[] SpriteSize;
        public readonly bool WholeCloth;
        public readonly bool DisableOthers;
        /// <summary>
        /// When set, every group uses this element id instead of a free one. It is null when the
        /// entry has no Replace key.
        /// </summary>
        public readonly short? Replace;
        public readonly ClothingAttrConfig ClothingAttr;
        public readonly short Charm;
        /// <summary>
        /// Always three entries in Big, Normal, Small order, already combined with the config
        /// file's directory; a size not given is null.
        /// </summary>
        public readonly string[] ImagePath;

        private PackageConfig(
            EAvatarElementsType type,
            byte[] group,
            float[] offset,
            short[] spriteSize,
            bool wholeCloth,
            bool disableOthers,
            short? replace,
            ClothingAttrConfig clothingAttr,
            short charm,
            string[] imagePath
        )
        {
            Type = type;
            Group = group;
            Offset = offset;
            SpriteSize = spriteSize;
            WholeCloth = wholeCloth;
            DisableOthers = disableOthers;
            Replace = replace;
            ClothingAttr = clothingAttr;
            Charm = charm;
            ImagePath = imagePath;
        }

        public static IEnumerable<PackageConfig> LoadFrom(FileInfo file)
        {
            // The Lua chunk must return exactly one value, and that value must be a table. Because
            // this is an iterator, the script runs only when enumeration starts.
            if (!LuaGame.Instance.DoString(File.ReadAllText(file.FullName)).TryGetSingle(out var tableObj))
            {
                throw new Exception("Failed to load Config.lua");
            }

            if (tableObj is not LuaTable tableList)
            {
                throw new Exception("Incorrect Config.lua");
            }

            foreach (var key in tableList.GetKeys<int>())
            {
                GLog.TagLog("ElementsLoader", $"Load {key}");
                var table = tableList.Get<int, LuaTable>(key);
                string typeName;
                table.Get("Type", out typeName);
                // Enum.Parse throws on a Type string that names no EAvatarElementsType member.
                var type = (EAvatarElementsType)Enum.Parse(typeof(EAvatarElementsType), typeName);
                List<byte> group;
                table.Get("Group", out group);
                // Each failed check throws with a short code: 1 for an empty Group, 2 for an
                // Offset that is absent or not two entries, and 3 for the same on SpriteSize.
                if (group.Count < 1)
                {
                    throw new Exception("1");
                }
                List<float> offset;
                table.Get("Offset", out offset);
                if (offset?.Count != 2)
                {
                    throw new Exception("2");
                }
                List<short> spriteSize;
                table.Get("SpriteSize", out spriteSize);
                if (spriteSize?.Count != 2)
                {
                    throw new Exception("3");
                }
                // WholeCloth stays false for any type other than Cloth, since it is only read
                // below.
                bool wholeCloth = false, disableOthers;
                table.Get("DisableOthers", out disableOthers);
                short? replace = null;
                if (table.ContainsKey("Replace"))
                {
                    table.Get("Replace", out replace);
                }

                ClothingAttrConfig clothingAttr = null;
                // ClothingAttr is read only for Cloth entries and stays null otherwise.
                if (type == EAvatarElementsType.Cloth)
                {
                    table.Get("WholeCloth", out wholeCloth);
                    clothingAttr = ClothingAttrConfig.LoadFrom(table.Get<LuaTable>("ClothingAttr"));
                }

                short charm;
                table.Get("Charm", out charm);

                LuaTable imagePathTable;
                table.Get("ImagePath", out imagePathTable);
                string[] imagePath = new string[3];
                if (imagePathTable.ContainsKey("Big"))
                {
                    imagePathTable.Get("Big", out imagePath[0]);
                }
                if (imagePathTable.ContainsKey("Normal"))
                {
                    imagePathTable.Get("Normal", out imagePath[1]);
                }
                if (imagePathTable.ContainsKey("Small"))
                {
                    imagePathTable.Get("Small", out imagePath[2]);
                }
                // A missing size stays null, so that the sprite loader reuses the last image.
                string[] imageFullPath = imagePath.Select(path => path == null ? null : Path.Combine(file.Directory?.FullName ?? "/", path)).ToArray();

                // ToArray gives each PackageConfig its own arrays, separate from the lists read
                // from Lua.
                yield return new PackageConfig(
                    type,
                    group.ToArray(),
                    offset.ToArray(),
                    spriteSize.ToArray(),
                    wholeCloth,
                    disableOthers,
                    replace,
                    clothingAttr,
                    charm,
                    imageFullPath
                );
            }
        }
    }
}
