/*
 * Holds fixed help content for assigning materials to groups of parts: a title, an image file name
 * and a long body text. Every member is a compile-time constant, so its value is copied into each
 * place that reads it, and no state or call order is involved.
 */
namespace QuareTro.Wpf;

internal static class MaterialQuickApplyHelpText
{
    public const string DialogTitle = "Assigning Materials to Your Cutting List";
    /// <summary>
    /// Holds only a bare file name with no folder or pack URI, so whatever loads it must supply the
    /// location.
    /// </summary>
    public const string HelpImageFileName = "materials-quick-apply.png";

    /// <summary>
    /// A verbatim string: every line break and leading space between the quotes is part of the
    /// text, and each doubled quote becomes one quote character, so ""or name contains:"" reads as
    /// "or name contains:". The counts in the example, such as 4 of 16 and 1 of 16, are typed in
    /// rather than computed, so they stay the same whatever the list holds.
    /// </summary>
    public const string Body =
@"This guide explains how to assign wood or sheet types to groups of parts without changing them one row at a time.

HOW IT WORKS
Two steps:
  1. Choose which parts — shortcut buttons or the ""or name contains:"" box.
  2. Click Apply on a material row in the Sheet Stock or Solid Wood tab above.
Shortcuts and the text box only pick which parts get the material. They never add rows and never change Name, width, length, or quantity — only Material.
• Match is case-insensitive on Name. Typing shelf finds Shelf or Adjustable Shelf.
• Empty box: the next Apply targets every row.
• Read the live counter under the buttons before you click.

STEP-BY-STEP EXAMPLE (16-PART SAMPLE LIST)
Built-in demo: 16 rows (default Hard Maple) — side rails, shelves, back slat, drawer parts, etc.
1. Carcase sides — Click Sides (box fills side). Counter: 4 of 16. Click Apply.
2. Shelving — Click Shelves (shelf). Counter: 4 of 16. Click Apply on another row.
3. Cabinet back — Click Back (back). Counter: 1 of 16. Click Apply.
4. Drawers — Type drawer. Counter: 4 of 16. Click Apply.
5. Whole list — Click All parts (box clears). Counter: all 16. Next Apply hits every row.
Tip: Drawer side matches both side and drawer — pick the group you want each time.

AUTOMATIC SHEET SIZE AND NOMINAL THICKNESS
Apply also updates job stock settings (see the status line at the bottom):
• Sheet Stock tab — sheet width × height from the material row you clicked.
• Solid Wood tab — nominal thickness from the Thick column when greater than zero.
Kerf and edge trim come from Settings → Sheet stock, not the material row.

TROUBLESHOOTING
Nothing changed — Status says ""No parts matched"": spelling or try a shorter word. Blank Name rows are skipped. Wrong tab: sheet Apply does not set board thickness.
Wrong rows changed — Substring match is literal (back also matches Back rail). Pick a different group (Sides → Shelves) before the next material.
Wrong material — Your part selection stays the same; click Apply on the correct row.
Layout unchanged — Apply does not run Optimize. Re-run Optimize when done assigning.
Sheet size vs thickness — Use the tab that matches your workflow.
No ""Nominal thickness set to…"" — Thick column is 0 on that library row.
Unexpected matches — Match is anywhere in Name, not whole words.
Typed material by hand — Manual entry does not set sheet size or thickness.
Forgot to change the group — The word in the box stays until you pick another shortcut.
Quantity — One grid row counts as one line; counter is rows, not total pieces.
After import — Use shortcuts or keywords, then Apply per group as above.";
}
