/*
 * Tests the plug-in against the stub game. The constructor clears and refills the shared base
 * rows, points the mods folder at the sample mods, and calls Initialize; xUnit's Dispose runs the
 * plug-in's Dispose after each test. AvatarElements, Clothing and the AvatarManager singleton are
 * static and shared by every test, which is why test parallelization is turned off. Clothing is
 * never emptied, so clothing checks count from the size before the call. Each test calls
 * InitModAvatar itself, then checks the package configs, the ids that elements take, the clothing
 * items, the sprites, or what an Avatar shows.
 */
using System;
using System.IO;
using System.Linq;
using Config;
using GameData.Domains.Character.AvatarSystem;
using GameData.Domains.Mod;
using HarmonyLib;
using TaiwuBeautyBase;
using UICommon.Character.Avatar;
using Xunit;
using static EAvatarElementsType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaiwuBeautyTests;

/// <summary>
/// Each test plays the game's part as example/ does: base rows, Initialize(), the game's calls, Dispose().
/// </summary>
public class PluginTests : IDisposable
{
    /// <summary>
    /// The sample mods sit in a mods folder beside the test assembly.
    /// </summary>
    private static readonly string SampleMods = Path.Combine(AppContext.BaseDirectory, "mods");
    private static readonly string[] FaceParts = ["Head", "BackHair", "FrontHair", "Eyes", "Eyebrows", "Mouth", "Beard", "Nose", "Feature", "Wrinkle"];
    /// <summary>
    /// Shown returns parts in this order, so tests that compare against Parts also check the order.
    /// </summary>
    private static readonly string[] Parts = ["Cloth", "ClothExtraPart", .. FaceParts];
    private readonly TaiwuBeauty _plugin = new();
    private readonly AvatarManager _manager = SingletonObject.getInstance<AvatarManager>();
    private readonly uint _base;

    public PluginTests()
    {
        // The rows are static and outlive each test, so they are rebuilt here and the base
        // template ids restart at 0.
        AvatarElements.Instance.Rows.Clear();
        var baseIds = new (byte Group, EAvatarElementsType Type, short[] Ids)[]
        {
            (1, Cloth, [1, 2, 5]), (1, Decoration, [1, 3]), (1, WhiteHair, [1, 2]),
            (2, Cloth, [1, 2, 3]), (2, Decoration, [2, 3]), (2, WhiteHair, [1, 5]),
        };
        foreach (var (group, type, ids) in baseIds)
        {
            foreach (var id in ids)
            {
                AvatarElements.Instance.Rows.Add(new AvatarElementsItem((uint)AvatarElements.Instance.Count, group, type, id, 0, 1f,
                    [0f, 0f], false, 0, $"base_{group}_{type}_{id}", [0, 0], 0, true, null, -1, false, false, false, null));
            }
        }
        // With these rows _base is 14 (3+2+2 in group 1, 3+2+2 in group 2), and package template
        // ids are checked as offsets from it.
        _base = (uint)AvatarElements.Instance.Count;
        ModManager.ModsFolder = SampleMods;
        _plugin.Initialize();
    }

    public void Dispose() => _plugin.Dispose();

    /// <summary>
    /// Each mod gets its own folder holding a ClothPackage folder. A null Lua leaves out
    /// Config.lua, and every call makes a new temp root.
    /// </summary>
    private static string TempMods(params (string Name, string ConfigLua)[] mods)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        foreach (var (name, lua) in mods)
        {
            var package = Directory.CreateDirectory(Path.Combine(root, name, "ClothPackage")).FullName;
            if (lua != null)
            {
                File.WriteAllText(Path.Combine(package, "Config.lua"), lua);
            }
        }
        return root;
    }

    private static string[] Shown(Avatar avatar) => Parts.Where(part => avatar.CGet<CImage>(part).enabled).ToArray();

    /// <summary>
    /// Harmony can still list a method whose patches were all removed, so only methods that still
    /// have a patch owner count.
    /// </summary>
    private static string[] PatchedMethods() =>
        Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Count > 0).Select(m => m.Name).Order().ToArray();

    [Fact]
    public void InitializePatchesTheGameAndDisposeRemovesEveryPatch()
    {
        Assert.Equal(FaceParts.Select(part => "Update" + part).Append("InitModAvatar").Append("GetSprite").Append("InternalUpdateCloth").Order(),
            PatchedMethods());

        // After Dispose, InitModAvatar runs unpatched and builds only the base rows. Cloth 3 is
        // not a base id in group 1, so it has neither an asset nor a sprite.
        _plugin.Dispose();
        Assert.Empty(PatchedMethods());
        _manager.InitModAvatar();
        Assert.Null(_manager.GetAsset(1, Cloth, 3));
        Assert.Null(_manager.GetSprite(1, Cloth, 0, 3));
    }

    [Fact]
    public void ReadsEachPackageUnderATemplateIdCountedOnByItsGroups()
    {
        _manager.InitModAvatar();

        var configs = AvatarElementsLoader.PackageConfigs;
        // With _base 14 the keys are 16, 17, 18, 20 and 21.
        Assert.Equal([_base + 2, _base + 3, _base + 4, _base + 6, _base + 7], configs.Keys.Order());
        var robe = configs[_base + 2];
        Assert.Equal(Cloth, robe.Type);
        Assert.Equal([1, 2], robe.Group);
        Assert.Equal([40f, 20f], robe.Offset);
        Assert.Equal([512, 1024], robe.SpriteSize);
        Assert.True(robe.WholeCloth && robe.DisableOthers);
        Assert.Equal(30, robe.Charm);
        Assert.Equal("Phoenix Robe", robe.ClothingAttr.Name);
        Assert.Equal(Path.Combine(SampleMods, "SampleMod", "ClothPackage", "robe_big.png"), robe.ImagePath[0]);
        // This package's Normal image path is null; the missing-image test below draws its sprites
        // from the one Big image.
        Assert.Null(configs[_base + 3].ImagePath[1]);
        // This replace package takes Cloth 2 in group 2 (see the ids test) and adds no clothing
        // item.
        Assert.Equal((short)2, configs[_base + 4].Replace);
    }

    /// <summary>
    /// Double braces stay literal in these plain strings, so Config.lua returns a list whose first
    /// entry is the package table. The thrown message must match the text exactly.
    /// </summary>
    [Theory]
    [InlineData("return", "Failed to load Config.lua")]
    [InlineData("return 5", "Incorrect Config.lua")]
    [InlineData("return {{ Type = 'Cloth', Group = {} }}", "1")]
    [InlineData("return {{ Type = 'Cloth', Group = {1} }}", "2")]
    [InlineData("return {{ Type = 'Cloth', Group = {1}, Offset = {0, 0}, SpriteSize = {1} }}", "3")]
    [InlineData("return {{ Type = 'Hat', Group = {1} }}", "Requested value 'Hat' was not found.")]
    public void RejectsABadConfigLua(string lua, string message)
    {
        // A fresh temp mods folder holding only this one mod replaces the sample mods for this
        // test.
        ModManager.ModsFolder = TempMods(("Mod", lua));

        Assert.Equal(message, Assert.ThrowsAny<Exception>(_manager.InitModAvatar).Message);
    }

    [Fact]
    public void SkipsAModWithoutClothPackageAndOneWithoutConfigLua()
    {
        // A has no ClothPackage, B has a ClothPackage without Config.lua, and C is valid. Only C's
        // decoration is expected, under _base + 1.
        ModManager.ModsFolder = TempMods(("B", null), ("C", "return {{ Type = 'Decoration', Group = {1}, Offset = {0, 0}, SpriteSize = {1, 1}, ImagePath = {} }}"));
        Directory.CreateDirectory(Path.Combine(ModManager.ModsFolder, "A"));
        // GLog writes to Console in the stub, so output is captured here and restored in finally
        // even if the call throws.
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try
        {
            _manager.InitModAvatar();
        }
        finally
        {
            Console.SetOut(stdout);
        }

        Assert.Contains("Missing Config.lua", log.ToString());
        Assert.Equal([_base + 1], AvatarElementsLoader.PackageConfigs.Keys);
    }

    [Fact]
    public void RegistersEachPackageUnderTheLowestFreeIdOfItsType()
    {
        _manager.InitModAvatar();

        // Cloth 4 is the lowest id free in group 1 (1, 2, 5) and group 2 (1, 2, 3), so the whole cloth takes it in both
        // and reserves Decoration 4 and WhiteHair 4; the shirt fills Cloth 3 in group 1.
        var expected = new (int Group, EAvatarElementsType Type, short Id, uint TemplateId)[]
        {
            (1, Cloth, 4, _base + 2), (2, Cloth, 4, _base + 2), (1, Cloth, 3, _base + 3), (2, Cloth, 2, _base + 4),
            (1, Decoration, 5, _base + 6), (2, Decoration, 5, _base + 6), (1, WhiteHair, 3, _base + 7),
        };
        // Decoration holds 1, 3 in group 1 and 2, 3 in group 2, with 4 reserved in both, so the
        // first id free in both is 5. WhiteHair in group 1 holds 1, 2 and the reserved 4, which
        // gives 3.
        foreach (var (group, type, id, templateId) in expected)
        {
            var config = _manager.GetAsset(group, type, id).Config;
            Assert.Equal((templateId, $"avatar_{group}_{type}_{id}"), (config.TemplateId, config.NameOrPath));
        }
    }

    [Fact]
    public void AddsOneClothingItemPerClothWithoutReplace()
    {
        // Clothing is shared and never cleared, so the count and indexes are measured from before.
        int before = Clothing.Instance.Count;
        _manager.InitModAvatar();

        // One item each for the robe and the shirt; the Cloth 2 replace package adds none.
        Assert.Equal(before + 2, Clothing.Instance.Count);
        var robe = Clothing.Instance[before];
        // The item's template id is its position in the list, and its display id is the Cloth
        // element id the robe registered under, 4.
        Assert.Equal(((short)before, "Phoenix Robe", "icon_robe", "Covers the whole figure.", (short)4),
            (robe.TemplateId, robe.Name, robe.Icon, robe.Desc, robe.DisplayId));
        Assert.All(new[] { 1, 2 }, group => Assert.Equal(_base + 2, _manager.GetAsset(group, Cloth, robe.DisplayId).Config.TemplateId));
        Assert.Equal(("Linen Shirt", (short)3), (Clothing.Instance[before + 1].Name, Clothing.Instance[before + 1].DisplayId));
    }

    [Fact]
    public void LoadsTheBigNormalAndSmallImagesOfAPackageElement()
    {
        _manager.InitModAvatar();

        var sprites = Enum.GetValues<AvatarSize>().Select(size => _manager.GetSprite(1, Cloth, (int)size, 4)).ToArray();
        // Each size has its own image, read at full size: 80x160, 40x80, 20x40.
        Assert.Equal([(80, 160), (40, 80), (20, 40)], sprites.Select(s => (s.texture.width, s.texture.height)));
        Assert.All(sprites, s => Assert.Equal(("avatar_1_Cloth_4", 100f), (s.name, s.pixelsPerUnit)));
        // Base assets carry no sprites, so a base cloth gives null.
        Assert.Null(_manager.GetSprite(1, Cloth, 0, 1));
    }

    [Fact]
    public void AMissingNormalOrSmallImageReusesTheLastAt200And400PixelsPerUnit()
    {
        _manager.InitModAvatar();

        // The shirt has only a Big image, 64x96. Normal and Small reuse it at 200 and 400 pixels
        // per unit, which draws it at half and a quarter of its size.
        var sprites = Enum.GetValues<AvatarSize>().Select(size => _manager.GetSprite(1, Cloth, (int)size, 3)).ToArray();
        Assert.Equal([100f, 200f, 400f], sprites.Select(s => s.pixelsPerUnit));
        Assert.All(sprites, s => Assert.Equal((64, 96), (s.texture.width, s.texture.height)));
    }

    [Fact]
    public void SpritesAreCachedPerTemplateId()
    {
        _manager.InitModAvatar();
        var sprite = _manager.GetSprite(1, Cloth, 0, 4);
        // A second InitModAvatar rebuilds the groups, yet the same Sprite comes back. Group 2
        // shares it because the robe has one template id in both groups.
        _manager.InitModAvatar();

        Assert.Same(sprite, _manager.GetSprite(1, Cloth, 0, 4));
        Assert.Same(sprite, _manager.GetSprite(2, Cloth, 0, 4));
    }

    [Fact]
    public void AWholeClothIsDrawnAloneWithBodyMovedByItsScaledOffset()
    {
        _manager.InitModAvatar();
        var avatar = new Avatar(new AvatarData { AvatarId = 1, ClothDisplayId = 3 }, AvatarSize.Small);
        // An ordinary cloth is drawn first, so the test also checks that switching to the whole
        // cloth clears what it showed.
        avatar.UpdateCloth();
        avatar.Data.ClothDisplayId = 4;
        avatar.UpdateCloth();

        var body = avatar.CGet<UnityEngine.RectTransform>("Body").localPosition;
        // The robe's offset (40, 20) times the Small factor 0.25 gives (10, 5); the y comes out
        // negated as -5.
        Assert.Equal((10f, -5f), (body.x, body.y));
        Assert.Same(_manager.GetSprite(1, Cloth, (int)AvatarSize.Small, 4), avatar.CGet<CImage>("Cloth").sprite);
        // ClothExtraPart stays hidden, although the unpatched cloth update would enable it.
        Assert.Equal(["Cloth"], Shown(avatar));
    }

    [Fact]
    public void FaceAndHairStayHiddenUnderADisableOthersClothUntilAnOrdinaryCloth()
    {
        _manager.InitModAvatar();
        var avatar = new Avatar(new AvatarData { AvatarId = 1, ClothDisplayId = 4 }, AvatarSize.Big);
        avatar.UpdateCloth();
        foreach (var part in FaceParts)
        {
            // The face Update methods are public, so they are called by name through reflection.
            typeof(Avatar).GetMethod("Update" + part).Invoke(avatar, null);
        }
        Assert.Equal(["Cloth"], Shown(avatar));

        // After a cloth without DisableOthers, every part shows again, including the face and hair
        // hidden before.
        avatar.Data.ClothDisplayId = 1;
        avatar.UpdateCloth();
        Assert.Equal(Parts, Shown(avatar));
    }
}
