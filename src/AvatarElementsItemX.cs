/*
 * Builds a Config.AvatarElementsItem by passing every argument, in the same order, straight to its
 * constructor, so a caller can set each field of an avatar element in one call. It adds no
 * defaults or checks of its own.
 */
using Config;

namespace TaiwuBeautyBase
{
    internal static class AvatarElementsItemX
    {
        public static AvatarElementsItem New
        (
            uint TemplateId,
            byte AvatarId,
            EAvatarElementsType Type,
            short ElementId,
            short ElemCharm,
            float CharmExtraArg,
            float[] Offset,
            bool Inherit,
            byte ColorGroup,
            string NameOrPath,
            short[] SpriteSize,
            byte ParentId,
            bool CanCreate,
            uint[] BanElements,
            short RelativeExtraPart,
            bool DisableRelativeType,
            bool ShouldMirrorEyes,
            bool ShouldHideMirrorObject,
            string[] SkeletonSlotAndAttachment
        )
        {
            // Argument order here must match the AvatarElementsItem constructor exactly. Several
            // neighbouring parameters share a type, so a swap would still compile.
            return new AvatarElementsItem
            (
                TemplateId,
                AvatarId,
                Type,
                ElementId,
                ElemCharm,
                CharmExtraArg,
                Offset,
                Inherit,
                ColorGroup,
                NameOrPath,
                SpriteSize,
                ParentId,
                CanCreate,
                BanElements,
                RelativeExtraPart,
                DisableRelativeType,
                ShouldMirrorEyes,
                ShouldHideMirrorObject,
                SkeletonSlotAndAttachment
            );
        }
    }
}
