/*
 * Fills an avatar asset's three sprite slots from image files on disk, as a Harmony prefix on
 * AvatarManager.GetSprite that runs before the game's own method. Only assets whose template id
 * has a package config in AvatarElementsLoader.PackageConfigs are handled. Sprites are built once
 * per template id and kept in a static cache, so later calls, and other assets of the same
 * template, reuse them. Assets that already hold three non-null sprites are left unchanged.
 */
using System.Collections.Generic;
using System.IO;
using GameData.Domains.Character.AvatarSystem;
using GameData.Domains.Character.AvatarSystem.AvatarRes;
using HarmonyLib;
using TaiwuBeautyBase;
using UnityEngine;

namespace TaiwuBeautyBase;

[HarmonyPatch]
internal static class AvatarModAssetLoader
{
    /// <summary>
    /// Keyed by template id. Entries are only ever added, never removed, so they live for the whole
    /// session.
    /// </summary>
    private static readonly Dictionary<uint, Sprite[]> Cache = new();
    [HarmonyPrefix]
    [HarmonyPatch(typeof(AvatarManager), nameof(AvatarManager.GetSprite))]
    public static void GetSprite(AvatarManager __instance, int avatarId, EAvatarElementsType elemType, int size,
        params short[] elemIds)
    {
        // Leaves the method when GetAsset returns null or the asset has no Config, and otherwise
        // binds the template id.
        if (__instance.GetAsset(avatarId, elemType, elemIds) is not { Config.TemplateId: var templateId } avatarAsset)
        {
            return;
        }
        if (!AvatarElementsLoader.PackageConfigs.TryGetValue(templateId, out var config))
        {
            return;
        }
        
        GLog.TagLog("AvatarModAssetLoader", $"GetSprite {avatarId} {size} {elemIds[0]}");
        // Three filled slots mean an earlier call, or the game, already supplied the sprites.
        if (avatarAsset.Sprites is { Length: 3 } && avatarAsset.Sprites[0] != null && avatarAsset.Sprites[1] != null && avatarAsset.Sprites[2] != null)
        {
            return;
        }

        // A cached null or empty array is ignored and the sprites are rebuilt.
        if (Cache.TryGetValue(templateId, out var sprites) && sprites !=null && sprites.Length > 0)
        {
            GLog.TagLog("ModAvatarAssetLoader", $"Use cache {sprites.Length}");
            avatarAsset.Sprites = sprites;
            return;
        }

        GLog.TagLog("ModAvatarAssetLoader", $"Load sprite at {config.ImagePath[0]}");
        
        // ImagePath slots are read as 0 Big, 1 Normal, 2 Small. Only the Big path is read without
        // an empty check.
        var bytesBig = File.ReadAllBytes(config.ImagePath[0]);
        // The 1000×1000 size is only a starting size, because LoadImage resizes the texture to the
        // decoded image.
        var texture = new Texture2D(1000,1000);
        texture.LoadImage(bytesBig);
        var pixelsPerUnit = 100;
        // The pivot is at the centre. At 100 pixels per unit, an 800-pixel-wide image spans 8
        // world units.
        var spriteBig = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), 0.5f * Vector2.one, pixelsPerUnit);
        spriteBig.name = avatarAsset.Config.NameOrPath;
        
        // Without a Normal image the Big texture is reused at pixels-per-unit 200, drawing it half
        // as large.
        pixelsPerUnit = 200;
        if (!config.ImagePath[1].IsNullOrEmpty())
        {
            pixelsPerUnit = 100;
            var bytesNormal = File.ReadAllBytes(config.ImagePath[1]);
            texture = new Texture2D(1000,1000);
            texture.LoadImage(bytesNormal);
        }
        var spriteNormal = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), 0.5f * Vector2.one, pixelsPerUnit);
        spriteNormal.name = avatarAsset.Config.NameOrPath;
        
        // Without a Small image the latest texture is reused at 400, so a missing slot never leaves
        // a null sprite.
        pixelsPerUnit = 400;
        if (!config.ImagePath[2].IsNullOrEmpty())
        {
            pixelsPerUnit = 100;
            var bytesSmall = File.ReadAllBytes(config.ImagePath[2]);
            texture = new Texture2D(1000,1000);
            texture.LoadImage(bytesSmall);
        }
        var spriteSmall = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), 0.5f * Vector2.one, pixelsPerUnit);
        spriteSmall.name = avatarAsset.Config.NameOrPath;

        // The array order matches the three slots checked above.
        sprites = [spriteBig ,spriteNormal ,spriteSmall];
        Cache.Add(templateId, sprites);
        avatarAsset.Sprites = sprites;
        
    }
}
