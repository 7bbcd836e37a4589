/*
 * Harmony prefixes on Avatar that change how a character is drawn when its cloth comes from a
 * package loaded by AvatarElementsLoader. A cloth is recognised by finding its asset's TemplateId
 * in AvatarElementsLoader.PackageConfigs, so these patches act only once that postfix has filled
 * it. The cloth prefix either draws a whole-cloth image itself and skips the game's cloth code, or
 * refreshes the face parts first and lets the game continue. Each face-part prefix skips the
 * game's method when the shown cloth's package sets DisableOthers, leaving that part undrawn.
 */
using System;
using UICommon.Character.Avatar;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using HarmonyLib;
using GameData.Domains.Character.AvatarSystem;
using GameData.Domains.Character.AvatarSystem.AvatarRes;
using GameData.Domains.Mod;

namespace TaiwuBeautyBase
{
    internal static class AvatarManipulator
    {
        [HarmonyPatch(typeof(Avatar), "InternalUpdateCloth")]
        [HarmonyPrefix]
        public static bool Avatar_InternalUpdateCloth(Avatar __instance, short clothId)
        {
            // Returning false from this prefix skips the game's InternalUpdateCloth. Returning
            // true lets it run after the face-part updates below.
            GLog.TagLog("AvatarManipulator", $"InternalUpdateCloth {clothId} {Enum.GetName(typeof(AvatarSize), __instance.Size)}");
            // The asset is fetched by the clothId argument, while the face-part prefixes below
            // look up Data.ClothDisplayId instead.
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, clothId);
            if (AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                // wholecloth
                if (config.DisableOthers)
                {
                    // This reset happens for any DisableOthers package, even one that is not a
                    // whole cloth; in that case the face-part updates below still run afterwards.
                    __instance.ResetToBlank();
                }
                if (config.WholeCloth)
                {
                    GLog.TagLog("AvatarManipulator", "WholeCloth");
                    // The config offset is scaled to the avatar size and then moves Body: x is
                    // added, y is subtracted and z is set to 0. Example: if FloatScaleBySize
                    // returns 10 and 20, Body moves by +10 on x and -20 on y.
                    float offX = AvatarManager.FloatScaleBySize(asset.Config.Offset[0], __instance.Size);
                    float offY = AvatarManager.FloatScaleBySize(asset.Config.Offset[1], __instance.Size);
                    RectTransform body = __instance.CGet<RectTransform>("Body");
                    Vector3 position = body.localPosition;
                    position.x += offX;
                    position.y -= offY;
                    position.z = 0.0f;
                    body.localPosition = position;

                    // SetImage is private, so it is invoked by reflection. It gets the Cloth image
                    // set to white, the Cloth type, true, and the cloth id as a one-element array.
                    // The argument array must fit its parameter list, or Invoke throws.
                    AccessTools.Method(typeof(Avatar), "SetImage").Invoke(__instance, new object[]{
                        __instance.CGet<CImage>("Cloth").SetColor(Color.white), EAvatarElementsType.Cloth, true, new short[] { clothId }
                    });

                    // The extra cloth part is emptied and disabled, so the whole cloth is drawn
                    // with no extra part.
                    CImage extraImage = __instance.CGet<CImage>("ClothExtraPart").SetColor(Color.white);
                    extraImage.sprite = null;
                    extraImage.enabled = false;
                    // Skips the original InternalUpdateCloth, and the face-part refresh below is
                    // not reached for a whole cloth.
                    return false;
                }
            }

            // Each of these calls goes through its own prefix below. When the shown cloth belongs
            // to a DisableOthers package, the matching part is left undrawn.
            __instance.UpdateHead();
            __instance.UpdateBackHair();
            __instance.UpdateFrontHair();
            __instance.UpdateEyes();
            __instance.UpdateEyebrows();
            __instance.UpdateMouth();
            __instance.UpdateBeard();
            __instance.UpdateNose();
            __instance.UpdateFeature();
            __instance.UpdateWrinkle();

            return true;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateHead", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateHead(Avatar __instance)
        {
            // Gate for the head. A cloth not found in PackageConfigs lets the original run; a
            // package cloth runs it only if DisableOthers is false. The lookup uses
            // Data.ClothDisplayId, the cloth currently shown.
            GLog.TagLog("AvatarManipulator", $"UpdateHead {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateBackHair", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateBackHair(Avatar __instance)
        {
            // Same gate as the head prefix, applied to the back hair.
            GLog.TagLog("AvatarManipulator", $"UpdateBackHair {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateFrontHair", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateFrontHair(Avatar __instance)
        {
            // Same gate, for the front hair; the displayed cloth decides whether it is drawn.
            GLog.TagLog("AvatarManipulator", $"UpdateFrontHair {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateEyes", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateEyes(Avatar __instance)
        {
            // Same gate, for the eyes; a DisableOthers package cloth suppresses them.
            GLog.TagLog("AvatarManipulator", $"UpdateEyes {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateEyebrows", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateEyebrows(Avatar __instance)
        {
            // Same gate, for the eyebrows; any cloth outside the packages leaves them to the game.
            GLog.TagLog("AvatarManipulator", $"UpdateEyebrows {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateMouth", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateMouth(Avatar __instance)
        {
            // Same gate, for the mouth.
            GLog.TagLog("AvatarManipulator", $"UpdateMouth {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateBeard", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateBeard(Avatar __instance)
        {
            // Same gate, for the beard; it is skipped only under a DisableOthers package cloth.
            GLog.TagLog("AvatarManipulator", $"UpdateBeard {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateNose", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateNose(Avatar __instance)
        {
            // Same gate, for the nose.
            GLog.TagLog("AvatarManipulator", $"UpdateNose {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateFeature", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateFeature(Avatar __instance)
        {
            // Same gate, for facial features; it uses the displayed cloth's package just like the
            // others.
            GLog.TagLog("AvatarManipulator", $"UpdateFeature {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }

        [HarmonyPatch(typeof(Avatar), "UpdateWrinkle", new Type[] { })]
        [HarmonyPrefix]
        public static bool Avatar_UpdateWrinkle(Avatar __instance)
        {
            // Same gate, for wrinkles, the last of the parts refreshed by the cloth prefix.
            GLog.TagLog("AvatarManipulator", $"UpdateWrinkle {__instance.Data.ClothDisplayId}");
            AvatarAsset asset = SingletonObject.getInstance<AvatarManager>().GetAsset(__instance.Data.AvatarId, EAvatarElementsType.Cloth, __instance.Data.ClothDisplayId);
            if (!AvatarElementsLoader.PackageConfigs.TryGetValue(asset.Config.TemplateId, out PackageConfig config))
            {
                return true;
            }
            return !config.DisableOthers;
        }
    }
}
