/*
 * Holds fixed help text, as a title and a body, explaining that sheet width and height are
 * separate axes.
 */
namespace QuareTro.Wpf;

internal static class SheetSizeOrientationHelpText
{
    public const string DialogTitle = "Sheet width vs height";

    /// <summary>
    /// Verbatim string, so the hard line breaks and two-space bullet indents appear as typed. The ″
    /// inch marks are a different character from the quote and need no doubling, while ""Length
    /// then Width"" does.
    /// </summary>
    public const string Body =
@"QuareTro treats Sheet W and Sheet H as fixed axes — they are not
interchangeable labels for the same rectangle.

STANDARD 4×8 PLYWOOD
  • Sheet W = 48″ (short edge — across the sheet on most table saws)
  • Sheet H = 96″ (long factory edge; face grain usually runs this way)
  • Settings → Grain on sheet → Long side (96″ on 4×8) matches this.

IF YOU REVERSE THEM (96 × 48)
  • Same area, but the optimizer sees the stock rotated 90°.
  • Nesting, rip lanes, yield, and trim rules can all change.
  • Grain on sheet follows the larger W or H you typed — update that
    setting if you flip the sheet dimensions.

PARTS ARE SEPARATE
  • Reversing sheet size does not swap part width and length.
  • Settings → ""Length then Width"" only changes how you type parts.

LAYOUT DISPLAY
  • Portrait stock (H > W, e.g. 48×96) may draw with the long edge
    horizontal on screen for readability. Optimization still uses the
    W and H values from the material row.

TIP: Match Sheet W/H to how the sheet sits at your saw, then click Apply
and re-run Optimize after any change.";
}
