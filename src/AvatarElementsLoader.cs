/*
 * Adds avatar elements, plus a clothing item for each new cloth, from the ClothPackage folders of
 * enabled mods after the game's InitModAvatar has run. The postfix loads every package config into
 * PackageConfigs and works out which ids each avatar and element type leave free in the existing
 * element table. It then creates one element for each group a package lists. Free ids come from
 * shared range lists, so an id given to one package stays taken for the rest. The avatar drawing
 * patches later look up PackageConfigs to tell package cloths from existing ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XLua;
using System.Reflection;
using HarmonyLib;
using GameData.Domains.Character.AvatarSystem;
using GameData.Domains.Character.AvatarSystem.AvatarRes;
using GameData.Domains.Mod;
using System.Linq;
using UnityEngine;

namespace TaiwuBeautyBase
{
    internal class AvatarElementsLoader
    {
        /// <summary>
        /// Replaced on each run of the postfix below. The key is the TemplateId written into every
        /// element made from that package, which lets the drawing patches map an element back to
        /// its package.
        /// </summary>
        public static Dictionary<uint, PackageConfig> PackageConfigs { get; private set; } = new Dictionary<uint, PackageConfig>();

        /// <summary>
        /// 从所有已启用的 Mod 的 ClothPackage 中读取易容信息
        /// </summary>
        /// <returns>一个 Dictionary, key 对应此配置使用的 TemplateId ，value 对应该配置</returns>
        private static Dictionary<uint, PackageConfig> LoadConfigFromAllEnabledPackage()
        {
            // Keys start from the existing element count and grow by each package's group count
            // before the package is stored, so each key is the running total. Example: with 100
            // existing elements, a package with 2 groups gets 102, and a next one with 1 group
            // gets 103.
            uint templateId = (uint)Config.AvatarElements.Instance.Count;
            var dict = new Dictionary<uint, PackageConfig>();
            foreach (ModId modId in ModManager.EnabledMods)
            {
                ModInfo modInfo = ModManager.GetModInfo(modId);
                string modPath = ModManager.GetModPath(modInfo);
                GLog.Log("Walk in " + modInfo.Title);
                var modDir = new DirectoryInfo(modPath);
                DirectoryInfo packageDir;
                // A mod is skipped unless it has exactly one ClothPackage folder, because
                // TryGetSingle fails both on none and on several.
                if (!modDir.GetDirectories("ClothPackage").TryGetSingle(out packageDir))
                {
                    continue;
                }
                GLog.TagLog("ElementsLoader", $"Load from {modInfo.Title}");
                FileInfo configFile;
                if (!packageDir.GetFiles("Config.lua").TryGetSingle(out configFile))
                {
                    GLog.TagWarn("TaiwuBeauty", "Missing Config.lua");
                    continue;
                }

                // LoadFrom is lazy, so the Lua file runs and its entries are checked during this
                // loop. A bad entry throws out of the whole load.
                foreach (PackageConfig config in PackageConfig.LoadFrom(configFile))
                {
                    templateId += (uint)config.Group.Length;
                    GLog.TagLog("ElementsLoader", $"id = {templateId}");
                    dict.Add(templateId, config);
                }
            }
            return dict;
        }

        /// <summary>
        /// 计算配置文件中实际可用的 id ，通过找 Config.AvatarElements.Instance 的 _dataArray 的中断获得
        /// </summary>
        private static Dictionary<byte, Dictionary<EAvatarElementsType, List<RangeInt>>> CollectAvailableElementIds()
        {
            // Free ids are the gaps between ids the table already uses, computed separately for
            // each AvatarId and element type.
            var avatarGroups = from item in Config.AvatarElements.Instance
                            group item by item.AvatarId;
            var resultDict = new Dictionary<byte, Dictionary<EAvatarElementsType, List<RangeInt>>>();
            foreach (var idGroup in avatarGroups)
            {
                if (!resultDict.ContainsKey(idGroup.Key))
                {
                    resultDict.Add(idGroup.Key, new Dictionary<EAvatarElementsType, List<RangeInt>>());
                }
                var typeDict = resultDict[idGroup.Key];
                foreach (var typeGroup in from item in idGroup
                                          group item by item.Type)
                {
                    var idList = typeGroup.Select(item => item.ElementId).ToList();
                    idList.Sort();
                    short previous = idList[0];
                    var availableList = new List<RangeInt>();
                    // A sentinel of short.MaxValue closes the list, so everything above the
                    // largest used id also counts as free. Example: used ids 0, 1, 4 give the
                    // ranges [2, length 2] and [5, length 32762], which ends at 32766. Repeated
                    // ids give a gap of 0 and add nothing.
                    foreach (short item in idList.Skip(1).Concat(new short[] { short.MaxValue }))
                    {
                        if (item - previous > 1)
                        {
                            availableList.Add(new RangeInt(previous + 1, item - previous - 1));
                        }
                        previous = item;
                    }
                    typeDict.Add(typeGroup.Key, availableList);
                }
            }
            return resultDict;
        }
        [HarmonyPatch(typeof(AvatarManager), "InitModAvatar", new Type[] { })]
        [HarmonyPostfix]
        public static void AvatarManager_InitModAvatar(AvatarManager __instance)
        {
            GLog.TagLog("AvatarElementsLoader", "Enter AvatarManager::InitModAvatar()");
            // The group list is private, so it is read by reflection. If it is absent or of
            // another type, the postfix does nothing.
            if (AccessTools.Field(typeof(AvatarManager), "_avatarGroupList").GetValue(__instance) is not List<AvatarGroup> avatarGroupList)
            {
                return;
            }
            // New clothing items are appended straight to the Clothing table's private backing
            // list. Without that list the load stops with an exception.
            if (AccessTools.Field(typeof(Config.Clothing), "_dataArray").GetValue(Config.Clothing.Instance) is not List<Config.ClothingItem> itemList)
            {
                throw new Exception("_dataArray not found");
            }

            PackageConfigs = LoadConfigFromAllEnabledPackage();
            var idAvailableDict = CollectAvailableElementIds();

            foreach (var pair in PackageConfigs)
            {
                uint templateId = pair.Key;
                PackageConfig config = pair.Value;
                // createItemFlag and sharedId are reset per package, so every package gets its own
                // clothing item and its own shared id.
                bool createItemFlag = false;
                short? sharedId = null;
                foreach (byte groupId in config.Group)
                {
                    var group = avatarGroupList.Find(g => g.Id == groupId);

                    short elementId;
                    if (config.Replace != null)
                    {
                        // A Replace id is used as given in every group and is not taken out of the
                        // free ranges.
                        elementId = (short)config.Replace;
                    }
                    else
                    {
                        // One id free in every group of the package is taken at its first group, so
                        // each group shows the same slot. Throws if a group or type in the config has
                        // no base elements to derive free ids from.
                        elementId = sharedId ??= config.Group.Select(g => idAvailableDict[g][config.Type]).ToList().PopCommon();
                        if (config.Type == EAvatarElementsType.Cloth && config.WholeCloth)
                        {
                            // A whole cloth also reserves the Decoration and WhiteHair ids equal to
                            // its own so those slots stay paired with the cloth id.
                            idAvailableDict[groupId][EAvatarElementsType.Decoration].Reserve(elementId);
                            idAvailableDict[groupId][EAvatarElementsType.WhiteHair].Reserve(elementId);
                        }
                    }

                    // Only one item is made per package; its DisplayId is the element id that all
                    // its groups share.
                    if (config.Type == EAvatarElementsType.Cloth && config.Replace is null && !createItemFlag)
                    {
                        // The item's TemplateId is the list's current length, the index it takes
                        // once appended. ClothingAttr is read for every Cloth config, so attr is
                        // set here.
                        var attr = config.ClothingAttr;
                        GLog.TagLog("AvatarElementsLoader", $"Append clothing at {itemList.Count} {elementId}");
                        // Only the name, icon, description and display id come from the package.
                        // The other fields are the fixed values labelled beside each argument.
                        Config.ClothingItem item = ClothingItemX.New(
                            (short)itemList.Count, // TemplateId
                            attr.Name, // Name
                            3, // Type
                            300, // Subtype
                            0, // Grade
                            attr.Icon, // Icon
                            attr.Desc, // Desc
                            true, // Transferable
                            false, // Stackable
                            true, // Wagerable
                            false, // Refinable
                            false, // Poisonable
                            true, // Repairable
                            5, // MaxDurability
                            10, // BaseWeight
                            100, // BaseValue
                            150, // BasePrice
                            1, // HappinessChange
                            600, // FavorabilityChange
                            3, // GiftLevel
                            45, // DropRate
                            4, // ResourceType
                            36, // PreservationDuration
                            176, // MakeItemSubType
                            2, // EquipmentType
                            -1, // EquipmentEffectId
                            elementId, // DisplayId
                            2 // AgeGroup
                        );
                        itemList.Add(item);
                        createItemFlag = true;
                    }

                    GLog.TagLog("TaiwuBeauty", $"Add new elements {templateId} {config.Type} {elementId} into {group.Id}");
                    // NameOrPath follows avatar_{group}_{type}_{id}. Example: group 1, type Cloth
                    // and id 50 give avatar_1_Cloth_50.
                    string name = $"avatar_{group.Id}_{Enum.GetName(typeof(EAvatarElementsType), config.Type)}_{elementId}";
                    var element = AvatarElementsItemX.New(
                        templateId,
                        group.Id,
                        config.Type,
                        elementId,
                        config.Charm,
                        1f,
                        config.Offset,
                        false,
                        0,
                        name,
                        config.SpriteSize,
                        0,
                        true,
                        null,
                        -1,
                        false,
                        false,
                        false,
                        null
                    );
                    // Every group of the package receives an element with the same templateId and,
                    // through sharedId or Replace, the same elementId.
                    group.Add(new AvatarAsset(element, true));
                }
            }
        }
    }
}
