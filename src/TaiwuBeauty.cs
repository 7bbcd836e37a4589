/*
 * Plugin entry point that applies the Harmony patches of three patch classes on Initialize and
 * removes them on Dispose.
 */
using HarmonyLib;
using TaiwuModdingLib.Core.Plugin;

namespace TaiwuBeautyBase;

[PluginConfig("TaiwuBeauty", "Nobody", "0")]
public class TaiwuBeauty : TaiwuRemakePlugin
{
    private Harmony? _harmony;

    public override void Initialize()
    {
        _harmony = new Harmony("Instance.Harmony.TaiwuBeauty");
        _harmony.PatchAll(typeof(AvatarElementsLoader));
        _harmony.PatchAll(typeof(AvatarManipulator));
        _harmony.PatchAll(typeof(AvatarModAssetLoader));
    }

    public override void Dispose()
    {
        // Calling Dispose before Initialize, or a second time, does nothing.
        if (_harmony == null) return;
        _harmony.UnpatchSelf();
        _harmony = null;
    }
}
