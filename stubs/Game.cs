// Stand-in for the game that loads the plug-in: plain classes with the members that the plug-in,
// example/ and tests/ call. The methods that the plug-in patches are NoInlining, so that every
// caller sees a patch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Config;
using GameData.Domains.Character.AvatarSystem;
using GameData.Domains.Character.AvatarSystem.AvatarRes;
using UnityEngine;
using UnityEngine.UI;
using XLua;

public static class GLog
{
    public static void Log(string message) => Console.WriteLine(message);

    public static void TagLog(string tag, string message) => Console.WriteLine($"[{tag}] {message}");

    public static void TagWarn(string tag, string message) => Console.WriteLine($"[{tag}] Warning: {message}");
}

public static class SingletonObject
{
    public static T getInstance<T>() where T : new() => Holder<T>.Instance;

    private static class Holder<T> where T : new()
    {
        public static readonly T Instance = new();
    }
}

public static class LuaGame
{
    public static readonly LuaEnv Instance = new();
}

public enum EAvatarElementsType
{
    Head, BackHair, FrontHair, Eyes, Eyebrows, Mouth, Beard, Nose, Feature, Wrinkle, Cloth, Decoration, WhiteHair
}

/// <summary>Also the index of the sprite of that size.</summary>
public enum AvatarSize
{
    Big, Normal, Small
}

public class CImage : Image
{
    public CImage SetColor(Color color)
    {
        this.color = color;
        return this;
    }
}

namespace TaiwuModdingLib.Core.Plugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginConfig : Attribute
    {
        public PluginConfig(string name, string author, string version)
        {
        }
    }

    public abstract class TaiwuRemakePlugin
    {
        public abstract void Initialize();

        public abstract void Dispose();
    }
}

namespace Config
{
    public class AvatarElementsItem
    {
        public readonly uint TemplateId;
        public readonly byte AvatarId;
        public readonly EAvatarElementsType Type;
        public readonly short ElementId;
        public readonly float[] Offset;
        public readonly string NameOrPath;

        public AvatarElementsItem(uint templateId, byte avatarId, EAvatarElementsType type, short elementId, short elemCharm,
            float charmExtraArg, float[] offset, bool inherit, byte colorGroup, string nameOrPath, short[] spriteSize,
            byte parentId, bool canCreate, uint[] banElements, short relativeExtraPart, bool disableRelativeType,
            bool shouldMirrorEyes, bool shouldHideMirrorObject, string[] skeletonSlotAndAttachment)
        {
            TemplateId = templateId;
            AvatarId = avatarId;
            Type = type;
            ElementId = elementId;
            Offset = offset;
            NameOrPath = nameOrPath;
        }
    }

    public class AvatarElements : IEnumerable<AvatarElementsItem>
    {
        public static readonly AvatarElements Instance = new();

        /// <summary>The base rows, which the host adds.</summary>
        public readonly List<AvatarElementsItem> Rows = new();

        public int Count => Rows.Count;

        public IEnumerator<AvatarElementsItem> GetEnumerator() => Rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ClothingItem
    {
        public readonly short TemplateId;
        public readonly string Name;
        public readonly string Icon;
        public readonly string Desc;
        public readonly short DisplayId;

        /// <summary>Name and Desc are text keys; the text of a key is the key itself here.</summary>
        public ClothingItem(short templateId, int name, sbyte itemType, short itemSubType, sbyte grade, string icon, int desc,
            bool transferable, bool stackable, bool wagerable, bool refinable, bool poisonable, bool repairable,
            short maxDurability, int baseWeight, int baseValue, int basePrice, sbyte happinessChange, int favorabilityChange,
            sbyte giftLevel, sbyte dropRate, sbyte resourceType, short preservationDuration, short makeItemSubType,
            sbyte equipmentType, short equipmentEffectId, short displayId, sbyte ageGroup)
        {
            TemplateId = templateId;
            Name = name.ToString();
            Icon = icon;
            Desc = desc.ToString();
            DisplayId = displayId;
        }
    }

    public class Clothing
    {
        public static readonly Clothing Instance = new();

        private readonly List<ClothingItem> _dataArray = new();

        public int Count => _dataArray.Count;

        public ClothingItem this[int templateId] => _dataArray[templateId];
    }
}

namespace GameData.Domains.Mod
{
    public readonly record struct ModId(string Folder);

    public class ModInfo
    {
        public string Title;
        internal string Folder;
    }

    public static class ModManager
    {
        /// <summary>The mods folder that the host names; each of its sub-folders is an enabled mod.</summary>
        public static string ModsFolder;

        public static IEnumerable<ModId> EnabledMods => Directory.GetDirectories(ModsFolder).Order().Select(folder => new ModId(folder));

        public static ModInfo GetModInfo(ModId modId) => new() { Title = Path.GetFileName(modId.Folder), Folder = modId.Folder };

        public static string GetModPath(ModInfo modInfo) => modInfo.Folder;
    }
}

namespace GameData.Domains.Character.AvatarSystem
{
    public class AvatarData
    {
        public byte AvatarId;
        public short ClothDisplayId;
    }

    public class AvatarGroup
    {
        public readonly byte Id;
        private readonly Dictionary<(EAvatarElementsType, short), AvatarAsset> _assets = new();

        public AvatarGroup(byte id) => Id = id;

        /// <summary>Files the asset under its Type and ElementId, replacing one there before.</summary>
        public void Add(AvatarAsset asset) => _assets[(asset.Config.Type, asset.Config.ElementId)] = asset;

        internal AvatarAsset Get(EAvatarElementsType type, short elementId) => _assets.GetValueOrDefault((type, elementId));
    }

    public class AvatarManager
    {
        private List<AvatarGroup> _avatarGroupList = new();

        /// <summary>Builds the avatar groups from the AvatarElements rows; the point where the game adds mod avatars.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitModAvatar()
        {
            _avatarGroupList = new List<AvatarGroup>();
            foreach (var row in AvatarElements.Instance)
            {
                var group = _avatarGroupList.Find(g => g.Id == row.AvatarId);
                if (group == null)
                {
                    _avatarGroupList.Add(group = new AvatarGroup(row.AvatarId));
                }
                group.Add(new AvatarAsset(row, false));
            }
        }

        public AvatarAsset GetAsset(int avatarId, EAvatarElementsType elemType, params short[] elemIds) =>
            _avatarGroupList.Find(g => g.Id == avatarId)?.Get(elemType, elemIds[0]);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Sprite GetSprite(int avatarId, EAvatarElementsType elemType, int size, params short[] elemIds) =>
            GetAsset(avatarId, elemType, elemIds)?.Sprites?[size];

        public static float FloatScaleBySize(float value, AvatarSize size) => value * new[] { 1f, 0.5f, 0.25f }[(int)size];
    }
}

namespace GameData.Domains.Character.AvatarSystem.AvatarRes
{
    public class AvatarAsset
    {
        public readonly AvatarElementsItem Config;
        public Sprite[] Sprites;

        public AvatarAsset(AvatarElementsItem config, bool isModAsset) => Config = config;
    }
}

namespace UICommon.Character.Avatar
{
    public class Avatar
    {
        public readonly AvatarData Data;
        public readonly AvatarSize Size;
        private readonly Dictionary<string, object> _parts = new() { ["Body"] = new RectTransform() };

        public Avatar(AvatarData data, AvatarSize size)
        {
            Data = data;
            Size = size;
            foreach (var name in new[] { "Cloth", "ClothExtraPart", "Head", "BackHair", "FrontHair", "Eyes", "Eyebrows", "Mouth", "Beard", "Nose", "Feature", "Wrinkle" })
            {
                _parts[name] = new CImage();
            }
        }

        public T CGet<T>(string name) => (T)_parts[name];

        /// <summary>Hides and clears every image.</summary>
        public void ResetToBlank()
        {
            foreach (var image in _parts.Values.OfType<CImage>())
            {
                image.sprite = null;
                image.enabled = false;
            }
        }

        /// <summary>Puts on the cloth in Data.ClothDisplayId.</summary>
        public void UpdateCloth() => InternalUpdateCloth(Data.ClothDisplayId);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalUpdateCloth(short clothId)
        {
            SetImage(CGet<CImage>("Cloth"), EAvatarElementsType.Cloth, true, clothId);
            CGet<CImage>("ClothExtraPart").enabled = true;
        }

        private void SetImage(CImage image, EAvatarElementsType type, bool visible, params short[] ids)
        {
            image.sprite = SingletonObject.getInstance<AvatarManager>().GetSprite(Data.AvatarId, type, (int)Size, ids);
            image.enabled = visible;
        }

        private void Show(string part) => CGet<CImage>(part).enabled = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateHead() => Show("Head");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateBackHair() => Show("BackHair");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateFrontHair() => Show("FrontHair");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateEyes() => Show("Eyes");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateEyebrows() => Show("Eyebrows");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMouth() => Show("Mouth");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateBeard() => Show("Beard");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateNose() => Show("Nose");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateFeature() => Show("Feature");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateWrinkle() => Show("Wrinkle");
    }
}
