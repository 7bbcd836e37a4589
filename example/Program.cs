// The start: plays the game's part around the plug-in, with the mods folder given as the argument.
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using GameData.Domains.Character.AvatarSystem;
using GameData.Domains.Mod;
using TaiwuBeautyBase;
using UICommon.Character.Avatar;
using UnityEngine;

// With no argument the mods folder is example/mods, and each of its sub-folders is read as one
// enabled mod, in sorted order.
ModManager.ModsFolder = args.Length > 0 ? args[0] : "example/mods";

// Base rows: two avatar groups, with gaps in their ids.
var baseIds = new Dictionary<byte, Dictionary<EAvatarElementsType, short[]>>
{
    [1] = new() { [EAvatarElementsType.Cloth] = [1, 2, 5], [EAvatarElementsType.Decoration] = [1, 3], [EAvatarElementsType.WhiteHair] = [1, 2], [EAvatarElementsType.FrontHair] = [1, 4] },
    [2] = new() { [EAvatarElementsType.Cloth] = [1, 2, 3], [EAvatarElementsType.Decoration] = [2, 3], [EAvatarElementsType.WhiteHair] = [1, 5], [EAvatarElementsType.FrontHair] = [2, 3] },
};
// The base rows go in before anything else, so every package element gets a template id after
// them.
foreach (var (group, types) in baseIds)
{
    foreach (var (type, ids) in types)
    {
        Console.WriteLine($"base group {group} {type}: {string.Join(", ", ids)}");
        foreach (var id in ids)
        {
            // A row's template id is the row count before it is added, so ids run 0, 1, 2 in
            // insertion order. Group 1 ends at 8 and group 2 at 17.
            AvatarElements.Instance.Rows.Add(new AvatarElementsItem((uint)AvatarElements.Instance.Count, group, type, id, 0, 1f, [0f, 0f],
                false, 0, $"base_{group}_{type}_{id}", [0, 0], 0, true, null, -1, false, false, false, null));
        }
    }
}
// This is 18 with the rows above. Any asset whose template id is at least this came from a mod
// package.
int baseCount = AvatarElements.Instance.Count;
// Clothing is read before the plug-in runs, so the loop below prints only the items added during
// InitModAvatar.
int clothingBefore = Clothing.Instance.Count;

var plugin = new TaiwuBeauty();
// Initialize installs the plug-in's patches, so it has to come before InitModAvatar and the sprite
// and cloth calls below for them to take effect.
plugin.Initialize();

var manager = SingletonObject.getInstance<AvatarManager>();
try
{
    // A failure is printed rather than rethrown, so the listings below still run and show whatever
    // the manager then holds.
    manager.InitModAvatar();
}
catch (Exception e)
{
    Console.WriteLine($"InitModAvatar failed: {e}");
}

// The package elements are the assets whose template id lies past the base rows.
var elements = (from g in baseIds.Keys
                from type in Enum.GetValues<EAvatarElementsType>()
                from id in Enumerable.Range(0, 16)
                let asset = manager.GetAsset(g, type, (short)id)
                where asset != null && asset.Config.TemplateId >= baseCount
                select asset.Config).ToList();
Console.WriteLine("== Package elements registered");
foreach (var e in elements)
{
    Console.WriteLine($"template {e.TemplateId}, group {e.AvatarId}, {e.Type} {e.ElementId}: {e.NameOrPath}");
}
Console.WriteLine("== Clothing items added");
for (int i = clothingBefore; i < Clothing.Instance.Count; i++)
{
    var item = Clothing.Instance[i];
    Console.WriteLine($"template {item.TemplateId}: {item.Name}, icon {item.Icon}, \"{item.Desc}\", display id {item.DisplayId}");
}

Console.WriteLine("== Package sprites");
foreach (var e in elements)
{
    foreach (var size in Enum.GetValues<AvatarSize>())
    {
        // The int value of each AvatarSize is the sprite index asked for. A missing asset or
        // sprite prints "none".
        var sprite = manager.GetSprite(e.AvatarId, e.Type, (int)size, e.ElementId);
        Console.WriteLine($"group {e.AvatarId} {e.Type} {e.ElementId} {size}: " +
            (sprite == null ? "none" : $"{sprite.name} {sprite.texture.width}x{sprite.texture.height} at {sprite.pixelsPerUnit} pixels per unit"));
    }
}

Console.WriteLine("== Portraits");
var parts = new[] { "Cloth", "ClothExtraPart", "Head", "BackHair", "FrontHair", "Eyes", "Eyebrows", "Mouth", "Beard", "Nose", "Feature", "Wrinkle" };
var avatar = new Avatar(new AvatarData(), AvatarSize.Normal);
// Each package cloth is drawn in turn, then cloth 1 of group 1, a base cloth. The last line
// therefore shows the parts after switching back to an ordinary cloth.
foreach (var (group, clothId) in elements.Where(e => e.Type == EAvatarElementsType.Cloth).Select(e => (e.AvatarId, e.ElementId)).Append(((byte)1, (short)1)))
{
    // One Avatar is reused for every cloth, so each line follows the cloth before it.
    avatar.Data.AvatarId = group;
    avatar.Data.ClothDisplayId = clothId;
    avatar.UpdateCloth();
    var body = avatar.CGet<RectTransform>("Body").localPosition;
    Console.WriteLine($"group {group} cloth {clothId}: cloth sprite {avatar.CGet<CImage>("Cloth").sprite?.name ?? "none"}, Body at ({body.x}, {body.y})");
    // Lists the parts whose images are enabled, in the order of parts.
    Console.WriteLine("  showing: " + string.Join(", ", parts.Where(p => avatar.CGet<CImage>(p).enabled)));
}

// Dispose removes the plug-in's patches.
plugin.Dispose();
Console.WriteLine("Disposed");
