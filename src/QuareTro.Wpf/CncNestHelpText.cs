/*
 * Holds the fixed English help strings for CNC nest mode as compile-time constants: three titles
 * and four bodies, with no methods and no state. The bodies are C# raw string literals, so the
 * indentation in front of each closing quote block is stripped from every line, and the text keeps
 * its own line breaks and bullet characters. The strings refer to each other by wording only. Menu
 * paths inside the bodies repeat the title constants as literal text, so renaming a title does not
 * update those references.
 */
using System.Windows;

namespace QuareTro.Wpf;

/// <summary>
/// Help text for CNC nest mode (cabinet parts on a CNC router).
/// </summary>
internal static class CncNestHelpText
{
    /// <summary>
    /// Uses the same words as the path "Help → CNC nest (cabinet parts)" at the end of DialogBody,
    /// so the two must be kept in step by hand.
    /// </summary>
    public const string DialogTitle = "CNC nest (cabinet parts)";
    /// <summary>
    /// Matches the "Help → Router bits &amp; nest spacing" entry under SEE ALSO in OverviewBody.
    /// </summary>
    public const string RouterBitsDialogTitle = "Router bits & nest spacing";
    /// <summary>
    /// Every body names this panel as "Settings → CNC router &amp; nesting". Changing this title
    /// leaves those mentions as they are.
    /// </summary>
    public const string SettingsPanelTitle = "CNC router & nesting";

    /// <summary>
    /// Short quick-start text that ends by pointing to the fuller help page. Its gap rule is bit
    /// diameter plus extra clearance: for example, a 0.25" bit with 0.02" clearance gives a 0.27"
    /// gap between parts.
    /// </summary>
    public const string DialogBody =
        """
        CNC NEST — WHAT IT IS

        A packing mode for cabinet and panel parts you will cut on a CNC router.
        It fits parts tightly on each sheet. It does not use table-saw rip or
        crosscut rules (no green cut lines on the layout).

        QUICK START
        1. On the Parts screen, set Sheet cut workflow to CNC nest.
        2. Pick your Router bit (1/4" compression is a common default).
        3. Optional: Settings → CNC router & nesting → Extra clearance.
        4. Mark grain on face parts that must not rotate; click Optimize.
        5. Check the Layout tab for sheet count, yield, and part positions.

        GAP BETWEEN PARTS
        • Gap = bit diameter + extra clearance (if any).
        • Table-saw Kerf (in Sheet stock settings) is separate — CNC uses the
          router bit, not the blade kerf.

        WHAT QUARETRO DOES NOT DO (YET)
        • No G-code, toolpaths, or machine control.
        • Print or use the layout as your nest plan, then build toolpaths in
          VCarve, Fusion, Aspire, ShopBot, or your usual CAM program.

        More detail: Help → CNC nest (cabinet parts).
        """;

    /// <summary>
    /// Longer guide to CNC nest. It covers the mode's purpose and limits, the shop flow from nest
    /// into CAM, and how it compares with the Rip-first and Strict saw modes.
    /// </summary>
    public const string OverviewBody =
        """
        WHAT CNC NEST IS FOR
        • Cabinet parts and other flat panel parts you will cut on a CNC router.
        • Tight nesting to save sheets — often fewer sheets than table-saw modes.
        • Planning before CAM: how many sheets, where each part goes, yield %.

        WHAT IT IS NOT
        • Not CAM software. QuareTro does not write G-code, lead-ins, tabs,
          or toolpaths, and cannot send a job to your machine.
        • Not for table-saw breakdown — use Rip-first or Strict for that.

        TYPICAL SHOP FLOW
        1. Nest in QuareTro → sheet count and part positions.
        2. Print the Layout or keep it on screen while you work in CAM.
        3. Set up the same sheet size and bit in CAM; draw or import parts.
        4. Generate toolpaths / G-code in CAM and run on the CNC.

        STEP BY STEP IN QUARETRO
        1. Enter or import parts (Name, Width, Height, Qty, Material, Grain).
        2. Set sheet size and edge trim (top toolbar or Settings → Sheet stock).
        3. Parts screen → Sheet cut workflow → CNC nest.
        4. Pick Router bit (combo appears when CNC nest is selected).
        5. Settings → CNC router & nesting — adjust Extra clearance if needed
           (often 0; add a little for vacuum hold-down or rough edges).
        6. Turn on Visible grain for face-grade parts; mark grain on those rows.
        7. Click Optimize (blue plywood group).
        8. Layout tab — verify sheet count, yield, grain, and spacing summary.

        CNC NEST VS TABLE SAW MODES
        • CNC nest — routed parts; usually the densest pack.
        • Rip-first — column strips for rip-then-crosscut on a table saw.
        • Strict — guillotine layout for clearer saw cut paths; may use more sheets.
        Run more than one mode and compare yield on the Layout banner.

        SEE ALSO
        • Help → Router bits & nest spacing
        • Help → Sheet cut workflow
        • ? icons next to Sheet cut workflow and Router bit on the Parts screen.
        """;

    /// <summary>
    /// Explains the spacing rule in detail. Its custom-bit example of 0.236 inches for 6 mm comes
    /// from 6 ÷ 25.4 ≈ 0.2362, rounded to three places.
    /// </summary>
    public const string RouterBitsBody =
        """
        WHY THE BIT MATTERS
        On a CNC, the cutter must fit between parts. QuareTro leaves a gap
        equal to your bit diameter (plus any extra clearance you set). Wrong
        bit size = wrong spacing and wrong sheet count.

        THE FORMULA
          Gap between parts = bit diameter + extra clearance

        • Bit diameter — from the router bit you select.
        • Extra clearance — optional; Settings → CNC router & nesting.
          Use 0 for a tight nest. Add 0–0.05" if you need more room for
          vacuum pods, onion-skin, or tear-out.

        BUILT-IN BITS
        • 1/8" spiral — small parts, detail work.
        • 1/4" compression — common default for cabinet panels.
        • 3/8" spiral — wider gap / heavier cuts.
        • 1/2" compression — large panels (diameter only affects nesting here).

        WHERE TO CHANGE IT
        • Parts screen — Router bit combo (when CNC nest is selected).
        • Settings → CNC router & nesting (green panel) — same picker, plus
          clearance and custom bits.

        CUSTOM BITS
        • Add custom bit… — name + diameter in inches (e.g. 0.236 for 6 mm).
        • Remove selected — user-added bits only; built-ins stay.
        • Your bits and last selection are saved automatically.

        KERF VS ROUTER BIT
        Kerf Width under Sheet stock is for table saws. CNC nest uses the router
        bit instead, so switching between CNC and saw modes does not mix them up.

        TIPS
        • Match the bit you will actually use in CAM.
        • "Compression" describes how the bit cuts; nesting only needs the diameter.
        • Grain-locked parts still will not rotate when visible grain is on.
        • After changing bit or clearance, Optimize again.
        """;

    /// <summary>
    /// Question-and-answer text. Several answers rest on the same gap rule, which is why a larger
    /// bit or more clearance is described as fitting fewer parts on each sheet.
    /// </summary>
    public const string FaqBody =
        """
        CNC NEST — COMMON QUESTIONS

        WHERE IS THE G-CODE?
        • QuareTro does not generate G-code. Nest here, then create toolpaths
          in your CAM software and send that file to the CNC.

        WHY DID SHEET COUNT CHANGE WHEN I PICKED A BIGGER BIT?
        • A larger bit (or more clearance) needs more gap between parts, so
          fewer parts fit per sheet. That is normal — re-optimize after changes.

        CNC USED MORE SHEETS THAN RIP-FIRST
        • Uncommon with grain unlocked. Compare modes on the Layout banner and
          use the workflow that matches how you will actually cut the job.

        I CHANGED KERF BUT THE CNC NEST DID NOT CHANGE
        • CNC uses Router bit (+ clearance), not saw Kerf. Pick the matching bit
          or add a custom diameter in Settings → CNC router & nesting.

        PARTS LOOK TOO TIGHT IN CAM
        • Confirm bit diameter matches your CAM tool.
        • Add Extra clearance if CAM also offsets by tool radius (double-counting)
          or if you need more hold-down room.

        GRAIN LOOKS WRONG
        • Turn on Visible grain, mark grain on face parts, and re-optimize.
          CNC nest will not rotate grain-locked parts.

        WHERE ARE THE GREEN CUT LINES?
        • Rip/cross guides are for table-saw modes only. CNC layouts show parts
          and grain — no saw cut lines.
        """;
}
