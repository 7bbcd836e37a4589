/*
 * Builds a Config.ClothingItem from named arguments, with the name and description supplied as
 * plain strings.
 */
using Config;
using HarmonyLib;

namespace TaiwuBeautyBase
{
    internal static class ClothingItemX
    {
        /// <summary>
        /// Returns a new item on every call; adding it to a table is left to the caller.
        /// </summary>
        public static ClothingItem New
        (
            short TemplateId,
            string Name,
            sbyte ItemType,
            short ItemSubType,
            sbyte Grade,
            string Icon,
            string Desc,
            bool Transferable,
            bool Stackable,
            bool Wagerable,
            bool Refinable,
            bool Poisonable,
            bool Repairable,
            short MaxDurability,
            int BaseWeight,
            int BaseValue,
            int BasePrice,
            sbyte HappinessChange,
            int FavorabilityChange,
            sbyte GiftLevel,
            sbyte DropRate,
            sbyte ResourceType,
            short PreservationDuration,
            short MakeItemSubType,
            sbyte EquipmentType,
            short EquipmentEffectId,
            short DisplayId,
            sbyte AgeGroup
        )
        {
            // In the two constructor slots that line up with Name and Desc in this method's
            // parameter list, 0 is passed, so the string arguments are not handed to the
            // constructor.
            var item = new ClothingItem
            (
                TemplateId,
                0,
                ItemType,
                ItemSubType,
                Grade,
                Icon,
                0,
                Transferable,
                Stackable,
                Wagerable,
                Refinable,
                Poisonable,
                Repairable,
                MaxDurability,
                BaseWeight,
                BaseValue,
                BasePrice,
                HappinessChange,
                FavorabilityChange,
                GiftLevel,
                DropRate,
                ResourceType,
                PreservationDuration,
                MakeItemSubType,
                EquipmentType,
                EquipmentEffectId,
                DisplayId,
                AgeGroup
            );
            // The Name and Desc fields are then written by reflection with the given strings,
            // overwriting what the constructor set there. This needs fields with exactly those
            // names.
            AccessTools.Field(typeof(ClothingItem), "Name").SetValue(item, Name);
            AccessTools.Field(typeof(ClothingItem), "Desc").SetValue(item, Desc);
            return item;
        }
    }
}
