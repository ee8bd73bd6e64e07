/*
 * Supplies the read-only, computed text and flags that drive two onboarding overlays, plus a few
 * small display values for the coverage room preview handle and the import status banner. The
 * Quick Start tutorial starts on a path picker and then offers three 1-based step sequences: a
 * short tour, sheet goods and solid wood. Each public step property first checks whether the
 * picker is showing, then hands the step index to one of the private per-path lookup tables. The
 * Guided Demo is a single 0-based sequence of nine steps whose text is switched directly on its
 * own index. The highlight flags combine both overlays' visibility and step state to decide which
 * main-screen controls light up. None of these properties has a backing field, so a binding sees a
 * new value only after a change notification is raised for that property name.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace QuareTro.Wpf.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
		/// <summary>
		/// Centres the resize handle on the right edge of the second preview rectangle by backing
		/// off half the handle size. For example, X 10, width 50 and handle size 8 give 10 + 50 - 4
		/// = 56.
		/// </summary>
		public double CoverageRoomPreviewSecondRectHandleX => CoverageRoomPreviewSecondRectX + CoverageRoomPreviewSecondRectWidth - (CoverageRoomPreviewSecondRectHandleSize / 2.0);
        /// <summary>
        /// Same centring on the bottom edge, so together with the X value the handle sits over the
        /// bottom-right corner. For example, Y 20, height 30 and handle size 8 give 20 + 30 - 4 =
        /// 46.
        /// </summary>
        public double CoverageRoomPreviewSecondRectHandleY => CoverageRoomPreviewSecondRectY + CoverageRoomPreviewSecondRectHeight - (CoverageRoomPreviewSecondRectHandleSize / 2.0);
        /// <summary>
        /// Both conditions must hold. A level of 0 or below hides the banner even when text is
        /// present, and a positive level with null, empty or whitespace-only text also hides it.
        /// </summary>
        public bool ShowImportStatusBanner => ImportStatusLevel > 0 && !string.IsNullOrWhiteSpace(ImportStatusBannerText);
        /// <summary>
        /// Only level 2 gets the darker red fill. Every other level, including 1, gets the amber
        /// fill. A new brush is created on every read, so two reads never return the same instance.
        /// </summary>
        public SolidColorBrush ImportStatusBannerFill => ImportStatusLevel == 2
            ? new SolidColorBrush(Color.FromRgb(148, 47, 47))
            : new SolidColorBrush(Color.FromRgb(138, 111, 34));

        /// <summary>
        /// Step 0 counts as picking even after a path has been chosen, so step 0 always shows the
        /// welcome screen and the real per-path content starts at index 1.
        /// </summary>
        public bool QuickStartIsPickingPath => QuickStartPath == QuickStartPathPicker || QuickStartStepIndex == 0;
 
        /// <summary>
        /// This depends only on the path value, so it can be true while QuickStartIsPickingPath is
        /// also true, which happens when a path is set but the step index is still 0.
        /// </summary>
        public bool QuickStartPathChosen => QuickStartPath != QuickStartPathPicker;

        /// <summary>
        /// These counts must match the highest step handled in the matching lookup tables below (6
        /// for the tour, 9 for sheet and solid). An index past the count falls through to the
        /// generic title and empty text. The picker or any unknown path gives 0.
        /// </summary>
        public int QuickStartTotalSteps
        {
            get
            {
                return QuickStartPath switch
                {
                    QuickStartPathTour => 6,
                    QuickStartPathSheet => 9,
                    QuickStartPathSolid => 9,
                    _ => 0
                };
            }
        }

        /// <summary>
        /// Any path value other than the three known constants, including the picker, shows the
        /// prompt text.
        /// </summary>
        public string QuickStartPathLabel
        {
            get
            {
                return QuickStartPath switch
                {
                    QuickStartPathTour => "Full Tour",
                    QuickStartPathSheet => "Sheet Goods path (plywood)",
                    QuickStartPathSolid => "Solid Wood path (boards)",
                    _ => "Pick a path"
                };
            }
        }

        /// <summary>
        /// For example, the sheet path at step 3 reads "Step 3 of 9 · Sheet Goods path (plywood)".
        /// The step index is shown as stored, so it is not clamped to the total.
        /// </summary>
        public string QuickStartProgressLabel
        {
            get
            {
                if (QuickStartIsPickingPath)
                    return "Welcome — pick a learning path";
                return $"Step {QuickStartStepIndex} of {QuickStartTotalSteps} · {QuickStartPathLabel}";
            }
        }

        /// <summary>
        /// The stored index is passed straight through, so the lookup tables are keyed from 1. An
        /// index outside a table's range returns that table's generic heading.
        /// </summary>
        public string QuickStartStepTitle
        {
            get
            {
                if (QuickStartIsPickingPath)
                    return "Welcome to QuareTro — pick how you want to learn";
                return QuickStartPath switch
                {
                    QuickStartPathTour => TourTitle(QuickStartStepIndex),
                    QuickStartPathSheet => SheetTitle(QuickStartStepIndex),
                    QuickStartPathSolid => SolidTitle(QuickStartStepIndex),
                    _ => "Quick Start"
                };
            }
        }

        /// <summary>
        /// While picking, a fixed introduction to both stock kinds is returned. Otherwise the text
        /// comes from the path's description table. An unknown path returns an empty string, and so
        /// does an out-of-range step.
        /// </summary>
        public string QuickStartStepDescription
        {
            get
            {
                if (QuickStartIsPickingPath)
                    return "QuareTro plans cuts for two kinds of stock, and the best answer depends on which one you're working with.\n\n" +
                           "• Sheet Goods (plywood, MDF, melamine): you pick a sheet size (4×8 etc.) and the optimizer nests parts onto sheets.\n" +
                           "• Solid Wood (boards, lumber): the optimizer plans cuts along the length of boards, using stock widths and trims.\n\n" +
                           "Pick a path below. You can switch any time with \"Change path\".";
                return QuickStartPath switch
                {
                    QuickStartPathTour => TourDescription(QuickStartStepIndex),
                    QuickStartPathSheet => SheetDescription(QuickStartStepIndex),
                    QuickStartPathSolid => SolidDescription(QuickStartStepIndex),
                    _ => string.Empty
                };
            }
        }

        /// <summary>
        /// There is no rationale text on the picker screen, so this returns an empty string there.
        /// Once a path is active, each step's reason comes from that path's table.
        /// </summary>
        public string QuickStartStepWhy
        {
            get
            {
                if (QuickStartIsPickingPath)
                    return string.Empty;
                return QuickStartPath switch
                {
                    QuickStartPathTour => TourWhy(QuickStartStepIndex),
                    QuickStartPathSheet => SheetWhy(QuickStartStepIndex),
                    QuickStartPathSolid => SolidWhy(QuickStartStepIndex),
                    _ => string.Empty
                };
            }
        }

        /// <summary>
        /// Like the other step properties, this returns an empty string while picking or for an
        /// unknown path, and otherwise reads the per-step instruction for the current path.
        /// </summary>
        public string QuickStartStepDoNext
        {
            get
            {
                if (QuickStartIsPickingPath)
                    return string.Empty;
                return QuickStartPath switch
                {
                    QuickStartPathTour => TourDoNext(QuickStartStepIndex),
                    QuickStartPathSheet => SheetDoNext(QuickStartStepIndex),
                    QuickStartPathSolid => SolidDoNext(QuickStartStepIndex),
                    _ => string.Empty
                };
            }
        }

        /// <summary>
        /// The tour has six steps, keyed 1 to 6. Index 0 or anything above 6 returns the generic
        /// "Full Tour" heading instead of an empty string.
        /// </summary>
        private static string TourTitle(int i) => i switch
        {
            1 => "1. What QuareTro does",
            2 => "2. The two optimization paths",
            3 => "3. The core flow (the same for both paths)",
            4 => "4. Where plywood-specific settings live",
            5 => "5. Where board-specific settings live",
            6 => "6. Wrap-up and where to go deeper",
            _ => "Full Tour"
        };

        /// <summary>
        /// Step 3 lists five moves that the sheet and solid tables later expand into nine steps
        /// each. Steps outside 1 to 6 return an empty string.
        /// </summary>
        private static string TourDescription(int i) => i switch
        {
            1 =>
                "QuareTro turns a cut list into a real layout: how many sheets or boards you need, and where each part goes.\n\n" +
                "Inputs: parts (name, size, quantity, material, grain), plus stock rules (sheet size, board length, kerf, trims).\n" +
                "Outputs: a sheet-by-sheet or board-by-board diagram, a yield number, and an export you can hand to the cut room.",
            2 =>
                "Sheet Goods (plywood, MDF, melamine): rectangular sheets like 4×8, 5×5. Parts are nested in 2D.\n\n" +
                "Solid Wood (boards, lumber): long boards of various widths. Cuts are mostly along the length; width comes from your stock list.\n\n" +
                "Most shops use both — and QuareTro keeps the two workflows separate so sheet rules don't leak into board jobs.",
            3 =>
                "Every job follows the same five moves:\n\n" +
                "1. Set stock rules (sheet size or board length, kerf, trims).\n" +
                "2. Import or type your parts list.\n" +
                "3. Assign materials per part.\n" +
                "4. Click the matching Optimize button.\n" +
                "5. Review the Layout tab and export.",
            4 =>
                "For plywood, the key controls live in the top toolbar:\n\n" +
                "• Four number boxes: Sheet Width, Sheet Height, Kerf, Edge Trim.\n" +
                "• The \"Sheet cut workflow\" combobox: Rip-first / Strict (table saw) or CNC nest (router). Click its ? for details.\n" +
                "• The \"Import Parts List\" and \"Optimize\" buttons (blue-bordered group).",
            5 =>
                "For boards, the controls split between the top toolbar and the Settings tab:\n\n" +
                "• Top toolbar: \"Solid Wood Settings\" button (opens a dialog) and \"Optimize Solid Wood\" button (brown-bordered group).\n" +
                "• Top toolbar: Panel mode status pill — click its ? for what ON vs OFF means; click Turn ON/OFF to flip it inline.\n" +
                "• Settings tab: board length, kerf for boards, start/end trim, nominal thickness, additional stock widths.",
            6 =>
                "You've seen the shape of the app. From here:\n\n" +
                "• Want to run a real plywood job end-to-end? Restart the tutorial and pick the Sheet Goods path.\n" +
                "• Have a solid-wood job? Restart and pick the Solid Wood path.\n" +
                "• Or just click Import Parts List and try a file. Highlights on key buttons stay on during the tutorial so you know where to look.",
            _ => string.Empty
        };

        /// <summary>
        /// Gives one short reason per tour step, keyed like the titles. Indexes outside 1 to 6
        /// return an empty string.
        /// </summary>
        private static string TourWhy(int i) => i switch
        {
            1 => "Knowing what you get out of it (yield + a layout) frames every setting that comes next.",
            2 => "Sheet and solid jobs use different math. Picking the right path first avoids wrong-stock answers later.",
            3 => "If you remember five moves, you can always find yourself in the app no matter how many buttons you see.",
            4 => "Most setup mistakes on plywood jobs come from a wrong sheet size, kerf, or workflow choice — all of them live here.",
            5 => "Board jobs fail silently when sheet assumptions sneak in. That's why the solid controls are in their own places.",
            6 => "Learning the whole app in one sitting is optional. The paths are there when a specific job comes up.",
            _ => string.Empty
        };

        /// <summary>
        /// Only step 6 mentions Finish, which lines up with the tour total of 6. Every earlier step
        /// tells the user to click Next.
        /// </summary>
        private static string TourDoNext(int i) => i switch
        {
            1 => "Click Next to see the two paths.",
            2 => "Click Next to see the flow that both paths share.",
            3 => "Click Next to tour the plywood controls.",
            4 => "Click Next to tour the solid-wood controls.",
            5 => "Click Next to finish and try one on your own.",
            6 => "Click Finish to close the tutorial. You can reopen it any time from Settings → Restart Quick Start Tutorial.",
            _ => string.Empty
        };

        /// <summary>
        /// There are nine sheet-goods steps, matching the total of 9. An out-of-range index returns
        /// the generic "Sheet Goods tutorial" heading.
        /// </summary>
        private static string SheetTitle(int i) => i switch
        {
            1 => "1. What \"sheet goods\" means here",
            2 => "2. Set your sheet size, kerf, and edge trim",
            3 => "3. Pick a sheet cut workflow",
            4 => "4. Import your parts list",
            5 => "5. Grain direction and materials",
            6 => "6. Run Optimize (sheet goods)",
            7 => "7. Read the Layout tab",
            8 => "8. Export the result for the cut room",
            9 => "9. Wrap-up — common pitfalls",
            _ => "Sheet Goods tutorial"
        };

        /// <summary>
        /// Step 4 refers to the highlighted Import button and step 5 to Material Quick Apply. These
        /// match the sheet-path step numbers checked by HighlightImportButton and
        /// HighlightMaterialPanel at the end, so renumbering steps here means changing those checks
        /// too.
        /// </summary>
        private static string SheetDescription(int i) => i switch
        {
            1 =>
                "Sheet goods = rectangular panels: plywood, MDF, melamine, particle board, hardboard.\n\n" +
                "The optimizer nests all your parts onto sheets of the size you specify, respecting kerf (blade width) and edge trim (the strip you lose from the factory edge).\n\n" +
                "A good sheet-goods answer tells you: how many sheets you need, which parts go on which sheet, and your yield percentage.",
            2 =>
                "Look at the four number boxes at the very top of the main screen:\n\n" +
                "• Sheet Width and Sheet Height — your stock size in inches (4×8 = 48 × 96).\n" +
                "• Kerf — saw blade width. 0.125 (1/8\") is typical for a table saw; 0.042 for a sharp track saw.\n" +
                "• Edge Trim — how much you shave off the factory edge before parts can start. 0.25\" is a safe default.\n\n" +
                "These four values drive every sheet calculation that follows.",
            3 =>
                "The combobox under \"Sheet cut workflow\" controls how the optimizer packs parts for how you will cut:\n\n" +
                "• Rip-trim + rip-first — trim the edge, then full-length rips and crosscuts; every sheet must admit at least one straight rip lane.\n" +
                "• Strict — guillotine-style packing with clear full-length rip lanes on every sheet when the layout admits them.\n" +
                "• CNC nest — dense packing for router jobs. Pick router bit on Parts screen; bit library in Settings → CNC router & nesting (green panel).\n\n" +
                "Click the ? next to the label for more detail. You can change this any time and re-optimize.",
            4 =>
                "Click the yellow-highlighted \"Import Parts List\" button.\n\n" +
                "A clean CSV has columns: Name, Width, Height, Quantity, Material, Grain (optional).\n\n" +
                "If you don't have a CSV yet, try the Guided Demo (blue card) — it walks you through on sample parts. Or type or paste rows directly into the grid.",
            5 =>
                "Two concepts to know before optimizing:\n\n" +
                "• Grain direction — plywood has a visible grain on the face. If a part must run with the grain (door panels, drawer fronts), mark it. The optimizer won't rotate grain-locked parts. The \"Visible grain (no rotation)\" checkbox at the top forces this globally for testing.\n" +
                "• Material — each row can have a material (e.g., \"Baltic Birch 3/4\", \"Hard Maple Ply 1/2\"). Optimize runs once per material group; mixing materials in the same sheet would be nonsense.\n\n" +
                "Use Material Quick Apply below to assign a material to parts with matching names.",
            6 =>
                "Click the yellow-highlighted \"Optimize\" button (the one with the icon, in the blue-bordered plywood group).\n\n" +
                "The optimizer runs your parts against the sheet size, kerf, edge trim, and workflow you set. On a typical 40-part job it finishes in a second or two; on huge jobs it can take longer.\n\n" +
                "The status line will show the strategy it used and whether every part was placed.",
            7 =>
                "The app switches you to the Layout tab automatically.\n\n" +
                "What to look for:\n" +
                "• Sheet count — how many full sheets you'll consume.\n" +
                "• Yield % — how much of each sheet becomes parts (vs waste).\n" +
                "• Placement — each part is drawn in place. Grain direction is shown so you can sanity-check at a glance.\n\n" +
                "The Settings tab has a toggle for horizontal (three across) or vertical sheet layout, depending on what your monitor likes.",
            8 =>
                "With a layout you're happy with, use the export/report area to produce a CSV, PDF, or printable layout for the shop floor.\n\n" +
                "A good handoff includes: the sheet diagrams, the material/quantity totals, and the yield. Most shops print the diagrams and pin them near the saw.",
            9 =>
                "Before you close this tutorial, three things that trip people up on sheet goods:\n\n" +
                "• Wrong kerf. 0 kerf packs parts too tightly and you'll get undersized finished parts. When in doubt, use 0.125\".\n" +
                "• Grain ignored. If grain matters on your job, check parts individually; global override is for quick tests only.\n" +
                "• Mixed materials in one import. The optimizer runs per material; make sure each row has the right material name.\n\n" +
                "That's the Sheet Goods path. Click Finish to close, or Change path to try the Solid Wood path next.",
            _ => string.Empty
        };

        /// <summary>
        /// Gives one reason per sheet step, keyed 1 to 9 like the titles. Any other index returns
        /// an empty string.
        /// </summary>
        private static string SheetWhy(int i) => i switch
        {
            1 => "Understanding that \"sheet goods\" means 2D nesting changes how you'll interpret yield and layout later.",
            2 => "These four numbers are the foundation of every sheet calculation. Wrong values here = wrong answers everywhere.",
            3 => "Workflow choice is a trade-off between yield % and cut-room ease. There's no universal right answer.",
            4 => "Importing is faster than typing, and the CSV format is the standard way shops exchange cut lists.",
            5 => "Grain and material are the two things the optimizer physically can't infer from a size — you have to tell it.",
            6 => "Optimize is the moment you go from \"shopping list\" to \"real plan with sheet counts and placements\".",
            7 => "Eyes on the layout before metal hits wood catches more mistakes than any other step in the workflow.",
            8 => "An optimized layout that never reaches the saw is waste. The export is what actually makes money.",
            9 => "Most bad results come from a small list of avoidable mistakes; knowing them up front saves a lot of re-cuts.",
            _ => string.Empty
        };

        /// <summary>
        /// Steps 4 and 6 ask the user to act on a highlighted control before clicking Next. Step 9
        /// offers Finish or Change path.
        /// </summary>
        private static string SheetDoNext(int i) => i switch
        {
            1 => "Click Next to set up your sheet size.",
            2 => "Click Next to pick a cut workflow.",
            3 => "Click Next — we'll import parts.",
            4 => "Click Import Parts List (highlighted) or Guided Demo, then click Next.",
            5 => "Check grain/material on your rows, then click Next.",
            6 => "Click Optimize (highlighted) — you'll jump to Layout automatically. Then click Next.",
            7 => "Scroll the sheets. When you've seen the idea, click Next.",
            8 => "Try an export if you're ready, then click Next.",
            9 => "Click Finish, or Change path to try the Solid Wood tutorial.",
            _ => string.Empty
        };

        /// <summary>
        /// There are nine solid-wood steps, matching the total of 9. An out-of-range index returns
        /// the generic "Solid Wood tutorial" heading.
        /// </summary>
        private static string SolidTitle(int i) => i switch
        {
            1 => "1. What \"solid wood\" means here",
            2 => "2. Open Solid Wood Settings",
            3 => "3. Board length, kerf, and trims",
            4 => "4. Additional stock widths list",
            5 => "5. Panel mode — OFF vs ON",
            6 => "6. Import your parts list",
            7 => "7. Materials, grain, and extra width per part",
            8 => "8. Run Optimize Solid Wood",
            9 => "9. Review layout & wrap-up",
            _ => "Solid Wood tutorial"
        };

        /// <summary>
        /// Step 6 mentions the highlighted Import button and step 7 covers per-part materials.
        /// These match the solid-path indexes 6 and 7 used by the highlight flags below. Step 8
        /// names a different Optimize button from the sheet path.
        /// </summary>
        private static string SolidDescription(int i) => i switch
        {
            1 =>
                "Solid wood = boards and lumber (hard maple, oak, walnut, etc.) — not plywood.\n\n" +
                "The optimizer plans cuts along the LENGTH of boards. Width comes from the stock widths you keep on hand. A typical job is: a pile of 8-foot rough boards in a few widths, and a cut list of rails, stiles, frames, and trim.\n\n" +
                "Solid-wood jobs have their own kerf, trim rules, and an optional panel-glue-up mode that sheet goods don't have.",
            2 =>
                "Look in the brown-bordered group in the top toolbar (next to the blue plywood group). Click \"Solid Wood Settings\".\n\n" +
                "This opens a dialog with all the board-specific controls in one place. You won't touch these on every job — most shops set them once for their typical stock and leave them.",
            3 =>
                "Inside the Solid Wood Settings you'll see:\n\n" +
                "• Board Length — default stock length in inches (96 = 8', 120 = 10').\n" +
                "• Kerf — same idea as plywood but often different saw/blade (bandsaw kerf, table saw with rip blade, etc.).\n" +
                "• Far left / far right planer snipe — how much you cut off each end of the board for a square, snipe-free start.\n" +
                "• Nominal Thickness for Cost — 4/4, 5/4, etc. Used only for cost reporting.",
            4 =>
                "The \"Additional Stock Widths\" field lets you enter the widths of board you buy, comma-separated (e.g., 3,4,5,6,8).\n\n" +
                "The optimizer will match each part to the narrowest stock width that fits (plus your extra-width allowance). If a part is 2.875\" wide and you stock 3, 4, 6, it uses 3\" stock.\n\n" +
                "This list is especially important when Panel mode is ON — see the next step.",
            5 =>
                "Panel mode switches how the optimizer chooses stock widths for each part.\n\n" +
                "QUICK DECISION\n" +
                "• Mixed cabinet, lots of narrow rips — OFF\n" +
                "• Wide glued panels from 6\"/8\" stock — ON\n\n" +
                "• OFF: natural rip widths — part width plus your extra-width allowance.\n" +
                "• ON: maps parts into your preferred widths list for glue-up from 6\"/8\" stock.\n\n" +
                "Flip it from the status pill on the main screen — Turn ON or Turn OFF next to the pill.",
            6 =>
                "Same import as sheet goods. Click \"Import Parts List\" in the blue group at the top (the parts grid is shared between sheet and solid jobs).\n\n" +
                "A solid-wood parts list usually has the same columns as plywood: Name, Width, Height (length along the grain), Quantity, Material, Grain.\n\n" +
                "If you're mixing sheet and solid parts in one import, mark each row with a material that identifies its stock family — the optimizer uses material to decide which pile each part belongs to.",
            7 =>
                "Two things that matter more on solid wood than on sheet goods:\n\n" +
                "• Grain — solid parts are almost always grain-locked (you pick boards for a reason). Make sure your rows are marked.\n" +
                "• Extra Width per part — a per-part allowance for jointing/planing losses. 1/16\"-1/8\" is typical. If narrow stock comes out looking too wide, set this closer to 0 while you test.\n\n" +
                "Material names should match what's in your library so cost math lines up.",
            8 =>
                "Click \"Optimize Solid Wood\" in the brown-bordered group at the top.\n\n" +
                "This is a DIFFERENT run from the plywood Optimize button — same parts grid, but the engine uses your board length, board kerf, trims, stock widths, and panel mode.\n\n" +
                "The status line updates and the Layout tab populates with board diagrams (long strips) rather than sheet rectangles.",
            9 =>
                "Layout for solid wood shows each board as a long strip with parts placed along the length, grouped by stock width.\n\n" +
                "What to check:\n" +
                "• Linear feet of each width — does it match what you'll actually buy?\n" +
                "• Cost estimate — uses your nominal thickness and any $/BdFt you've set.\n" +
                "• Short offcuts — if too many parts are being forced into oversized stock, revisit Panel mode and extra-width.\n\n" +
                "That's the Solid Wood path. Click Finish, or Change path to try the Sheet Goods tutorial.",
            _ => string.Empty
        };

        /// <summary>
        /// Gives one reason per solid step, keyed 1 to 9. Any other index returns an empty string.
        /// </summary>
        private static string SolidWhy(int i) => i switch
        {
            1 => "Sheet math and board math are not the same. The app treats them as separate workflows on purpose.",
            2 => "Board settings are behind a dialog so they don't clutter the main screen for plywood-only jobs.",
            3 => "These are per-shop constants. Getting them right once saves mistakes on every job afterwards.",
            4 => "The optimizer can only match parts to widths you tell it you actually stock.",
            5 => "Panel mode is the #1 source of \"why is my output so wide?\" questions. Knowing when to use it solves that.",
            6 => "The parts grid is shared, but the OPTIMIZE BUTTON you click decides whether the engine treats rows as sheet or board work.",
            7 => "Solid jobs live or die by grain and per-part allowances. Sheet jobs can be sloppier here; solid can't.",
            8 => "Clicking the wrong Optimize button is the most common first-run mistake — this step exists to prevent it.",
            9 => "Linear-feet and cost lines are how shops actually order lumber; the layout visual is the saw handoff.",
            _ => string.Empty
        };

        /// <summary>
        /// Steps 6 and 8 mention a highlighted control, but only step 6 has a matching highlight
        /// flag in this partial class.
        /// </summary>
        private static string SolidDoNext(int i) => i switch
        {
            1 => "Click Next to open Solid Wood Settings.",
            2 => "Open the Solid Wood Settings dialog, skim it, then click Next.",
            3 => "Adjust board length/kerf/trims if you need to, then click Next.",
            4 => "Set your additional stock widths, then click Next.",
            5 => "Review Panel mode on the pill; turn it ON/OFF if needed, then click Next.",
            6 => "Click Import Parts List (highlighted) or add rows, then click Next.",
            7 => "Check grain, materials, and extra width per part, then click Next.",
            8 => "Click Optimize Solid Wood (highlighted) — Layout opens automatically. Then click Next.",
            9 => "Review the board layouts, then click Finish or Change path to try Sheet Goods.",
            _ => string.Empty
        };

        //
        // ============================ Guided Demo ============================
        // A linear walkthrough that uses hardcoded sample parts to demonstrate
        // the sheet-goods and solid-wood optimizer paths end to end. No file
        // import is required — the user just clicks Next through each step.
        //

        public bool ShowGuidedDemoPrompt => !ShowGuidedDemo;

        /// <summary>
        /// The demo index is 0-based while the titles show 1-based counters, so index 0 reads "1/9"
        /// and index 8 reads "9/9". Any other index shows plain "Guided Demo".
        /// </summary>
        public string GuidedDemoStepTitle => GuidedDemoStepIndex switch
        {
            0 => "1/9 · Sample list ready (same idea as after Import)",
            1 => "2/9 · Live edits on the grid",
            2 => "3/9 · Pick which parts to change",
            3 => "4/9 · Apply material to those parts",
            4 => "5/9 · Sheet optimize → cut sheets",
            5 => "6/9 · Layout tab = proof before the saw",
            6 => "7/9 · Solid wood settings (boards)",
            7 => "8/9 · Solid optimize → board layout",
            8 => "9/9 · Done — full path seen",
            _ => "Guided Demo"
        };

        /// <summary>
        /// The text for each index describes what the next click will do, so the card always
        /// describes the action ahead of it. An index outside 0 to 8 gets general Next/Back/Skip
        /// help rather than an empty string.
        /// </summary>
        public string GuidedDemoStepDescription => GuidedDemoStepIndex switch
        {
            0 =>
                "ON SCREEN\n" +
                "• The User Parts List grid below is pre-loaded with sample solid parts — mostly 2.5\" wide rips plus a few ~10×25\" panels — width, height, quantity and material for each.\n" +
                "• The Sheet Width, Sheet Height, Kerf and Edge Trim boxes at the top are pre-filled — exactly the fields you'd set on a real job.\n\n" +
                "WHAT THIS IS\n" +
                "• It's the same picture you'd see right after importing a CSV: one part per row.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Just look at the grid — no typing required for this step.\n\n" +
                "AFTER YOU CLICK NEXT\n" +
                "• A second card appears, and the demo will change a few cells in the grid so you can see live editing in action.",
            1 =>
                "WHAT YOU WILL SEE (watch the User Parts List grid below)\n" +
                "• The first row — Quantity goes up by 1.\n" +
                "• The second row — Width drops by 0.5\".\n" +
                "• The fourth row — Height goes up by 0.75\".\n" +
                "• The edited cells flash a yellow highlight so the changes are easy to spot.\n\n" +
                "WHY\n" +
                "• Real jobs change mid-day. Editing the grid in place is faster than re-importing the whole file.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Click Next — the demo applies those three edits for you.",
            2 =>
                "WHAT HAPPENS WHEN YOU CLICK NEXT\n" +
                "• In the \"Material Quick Apply\" panel below, the \"Part name contains\" text box gets filled in with the word \"shelf\".\n" +
                "• That narrows the next step so only parts whose names contain \"shelf\" get a new material — everything else is left alone.\n\n" +
                "WHERE TO LOOK\n" +
                "• Bottom-left of the screen, the \"Material Quick Apply\" box. The filter field will update.\n\n" +
                "WHY\n" +
                "• It prevents the classic mistake of changing the material on every row when you only meant to update one type of part.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Click Next to set the filter.",
            3 =>
                "WHAT HAPPENS WHEN YOU CLICK NEXT\n" +
                "• Every row whose name contains \"shelf\" gets a real material name from your library (it picks Hard Maple if available, otherwise Baltic Birch).\n" +
                "• The affected rows briefly highlight so you can see exactly which ones changed.\n\n" +
                "WHY\n" +
                "• The optimizer groups parts by material before laying them out, and your cost report uses material too. Wrong material name → wrong sheet count and wrong cost.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Click Next to apply the material.",
            4 =>
                "WHAT HAPPENS WHEN YOU CLICK NEXT\n" +
                "• The demo runs the sheet-goods (plywood) optimizer using the current sheet size, kerf, edge trim and parts list.\n" +
                "• A status line updates while it runs, and the Layout tab fills in once placement succeeds.\n\n" +
                "WHY\n" +
                "• This is the moment a parts list becomes a real plan: how many sheets you need and where each piece goes.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Click Next to run the sheet optimize (it may take a moment on bigger jobs).",
            5 =>
                "WHERE YOU ARE\n" +
                "• The app jumps to the Layout tab. You'll see the sheet diagrams, each part drawn in place, and the export/report area.\n\n" +
                "WHAT TO USE THIS FOR\n" +
                "• Sanity-check: are all the parts on sheets? Does the grain look right? How many sheets did it take?\n" +
                "• Cut-room handoff: export or print the layout when your shop is ready.\n\n" +
                "WHY\n" +
                "• Bad inputs produce bad layouts. Looking at the diagram before cutting catches more mistakes than any other single step.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Scroll through the sheets, then click Next when you've seen enough.",
            6 =>
                "WHERE YOU ARE\n" +
                "• The app moves to the Settings tab so you can see the solid-wood (board) stock options: board length, kerf for boards, start/end trim, nominal thickness, additional stock widths.\n\n" +
                "WHAT TO REMEMBER\n" +
                "• Sheet jobs and solid-wood jobs use different math. They share the parts grid, but the settings and the Optimize button are separate on purpose.\n\n" +
                "WHY\n" +
                "• Board jobs need their own kerf and trim rules. Mixing them with sheet defaults gives bad layouts.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Skim the solid-wood settings, then click Next.",
            7 =>
                "WHAT HAPPENS WHEN YOU CLICK NEXT\n" +
                "• The app returns to the Optimization tab and runs the solid-wood optimizer on the same parts list, this time using your board length, kerf and stock widths.\n" +
                "• Board layout results populate once the run succeeds.\n\n" +
                "WHY\n" +
                "• You'll have now seen both major optimizers — sheet goods and solid wood — that customers ask about most often.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Click Next to run the solid optimize.",
            8 =>
                "WRAP-UP\n" +
                "• You're back on the Layout tab, this time looking at long board strips instead of sheet rectangles. Same idea: review before you cut.\n\n" +
                "WHAT TO TRY NEXT\n" +
                "• Import your own CSV, assign materials, set a filter if you need one, and run sheet and/or solid optimize as the job calls for it.\n\n" +
                "WHAT TO DO NOW\n" +
                "• Click Finish to close the demo.",
            _ => "Use Next / Back / Skip. The demo covers both the sheet-goods and solid-wood paths."
        };

        /// <summary>
        /// Keyed 0 to 8 like the titles. Any other index returns an empty string.
        /// </summary>
        public string GuidedDemoWhyItMatters => GuidedDemoStepIndex switch
        {
            0 => "Why this matters: you can learn the app without an import file — the grid layout is identical to a real job.",
            1 => "Why this matters: editing rows in place is the fastest fix when the job changes after import.",
            2 => "Why this matters: a filter limits material changes to the rows you really mean — no accidental swaps.",
            3 => "Why this matters: real material names from your library are what tie the layout and the cost report to actual stock.",
            4 => "Why this matters: optimizing turns a shopping list into a real plan — sheet count, placement and yield.",
            5 => "Why this matters: the Layout tab is your visual sign-off before any metal touches the wood.",
            6 => "Why this matters: solid-wood settings are kept separate so board jobs don't inherit sheet assumptions.",
            7 => "Why this matters: solid wood needs a second optimize pass — boards and sheets are different deliverables.",
            8 => "Why this matters: you've now walked the full path — import, edit, pick parts, material, sheet, layout, solid, review.",
            _ => string.Empty
        };

        // "What you should do right now" line for the demo.
        public string GuidedDemoNextAction => GuidedDemoStepIndex switch
        {
            0 => "► Next — see live grid editing",
            1 => "► Next — apply the sample quantity and size edits",
            2 => "► Next — set the \"shelf\" filter",
            3 => "► Next — apply a material to those parts",
            4 => "► Next — run the SHEET optimize",
            5 => "► Next — see the solid-wood settings",
            6 => "► Next — run the SOLID optimize",
            7 => "► Next — run the solid optimize",
            8 => "► Finish — close the guided demo",
            _ => string.Empty
        };

        /// <summary>
        /// Back is offered only from the second step on, so index 0 (and any negative value)
        /// disables it.
        /// </summary>
        public bool CanGuidedDemoGoBack => GuidedDemoStepIndex > 0;

        /// <summary>
        /// Only the final index, 8, or anything higher, shows Finish. Negative values still show
        /// Next.
        /// </summary>
        public string GuidedDemoNextLabel => GuidedDemoStepIndex < 8 ? "Next" : "Finish";

        /// <summary>
        /// Lights the Import button on sheet step 4, solid step 6 and demo step 0. The tour path
        /// never triggers it, and each overlay term is guarded by its own visibility flag, so a
        /// stale step index on a hidden overlay has no effect.
        /// </summary>
        public bool HighlightImportButton =>
            (ShowQuickStart && ((QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 4) ||
                                (QuickStartPath == QuickStartPathSolid && QuickStartStepIndex == 6))) ||
            (ShowGuidedDemo && GuidedDemoStepIndex == 0);

        /// <summary>
        /// Lights the material panel on sheet step 5, solid step 7 and demo steps 2 and 3, which
        /// are the filter and apply steps. As with the import flag, each term only counts while its
        /// overlay is shown.
        /// </summary>
        public bool HighlightMaterialPanel =>
            (ShowQuickStart && ((QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 5) ||
                                (QuickStartPath == QuickStartPathSolid && QuickStartStepIndex == 7))) ||
            (ShowGuidedDemo && (GuidedDemoStepIndex == 2 ||
                                GuidedDemoStepIndex == 3));
    }
}
