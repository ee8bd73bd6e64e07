/*
 * Supplies the explanatory sentence shown next to the roof-surface choice, switching on whether
 * the roof has two equal planes or one.
 */
using QuareTro.Builder.Core;

namespace QuareTro.Builder;

/// <summary>UI copy for roof surface count (shared by shed and cabin calculators).</summary>
public static class RoofSurfaceExplain
{
    /// <summary>
    /// Any value other than TwoEqualPlanes, including any future enum member, falls to the
    /// single-plane text.
    /// </summary>
    public static string InlineNote(RoofSurfaceCount surfaces) =>
        surfaces == RoofSurfaceCount.TwoEqualPlanes
            ? "Two equal planes: a symmetric gable has two identical sloped faces (same pitch, same developed size) — one each side of the ridge. Footprint width is the full building; each face uses half the span. The sheet count includes both faces (see “per face × 2”)."
            : "One roof plane: count a single sloped face — shed roof, mono-slope, lean-to, or one side only.";
}
