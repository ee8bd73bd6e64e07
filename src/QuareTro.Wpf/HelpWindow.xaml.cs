/*
 * Shows a built-in help browser: a list of topic titles, plus the heading, plain-text body and
 * optional picture of the selected topic. Each window builds its own fixed list of topics through
 * BuildTopics. The constructor copies every title into TopicList in the same order, so a position
 * in the list control is also a position in _topics. TopicList_SelectionChanged reads the selected
 * position, looks up the topic, writes its text and passes its image name to TryLoadTopicImage.
 * That helper either shows the bitmap that HelpAssets returns or collapses the picture area, so a
 * picture from an earlier topic never stays on screen.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuareTro.Wpf
{
    public partial class HelpWindow : Window
    {
        /// <summary>
        /// A field initializer fills this list, and field initializers run before the constructor
        /// body, so the list already holds every topic when the constructor loops over it.
        /// BuildTopics has to be static because a field initializer cannot call instance members.
        /// It returns a new list on each call, so every HelpWindow owns its own copy. The field is
        /// readonly and nothing in this class adds, removes or reorders entries after construction.
        /// That keeps its order the same as the order of titles in TopicList, and the selection
        /// handler relies on this match.
        /// </summary>
        private readonly List<HelpTopic> _topics = BuildTopics();

        /// <summary>
        /// Builds the window from its markup, copies the topic titles into the list control and
        /// selects the first one, so the window opens on a topic instead of empty panes.
        /// </summary>
        public HelpWindow()
        {
            // InitializeComponent loads the markup and connects the named elements TopicList,
            // TopicTitle, TopicBody, TopicImage and TopicImageBox. It must run before the loop
            // below, because every later line in this class uses those elements.
            InitializeComponent();
            // Titles are added one at a time in list order, so item i in TopicList is the title of
            // _topics[i]. Only the title string goes into the control, not the record, so the
            // handler has to map back through the position rather than read the topic from the
            // selected item. If titles were ever sorted, filtered or inserted in some other way, a
            // position would point at the wrong body and image. Example: choosing the fourth title
            // sets SelectedIndex to 3, and _topics[3] is the solid-wood topic.
            foreach (HelpTopic topic in _topics)
                TopicList.Items.Add(topic.Title);
            // Position 0 holds the welcome topic, the first entry BuildTopics creates. The title,
            // body and image are written only in TopicList_SelectionChanged. Selecting an item
            // here is therefore what fills them when the window first appears. Without it, they
            // would keep whatever the markup sets until a title is selected.
            TopicList.SelectedIndex = 0;
        }

        /// <summary>
        /// Displays the topic whose title is selected, found by its position. It reads
        /// SelectedIndex and returns early if the value falls outside _topics. Otherwise it fills
        /// the heading and body text and passes the topic's image name on to TryLoadTopicImage.
        /// Every call that gets past the guard overwrites the heading, the body and the picture
        /// area, so no text or image from the previous topic is left showing.
        /// </summary>
        private void TopicList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The position is used instead of SelectedItem because the control holds only title
            // strings. Matching by text would also pick the wrong topic if two topics ever shared
            // a title.
            int idx = TopicList.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, for example after the selection is
            // cleared. The guard then returns before _topics is indexed, and the panes keep
            // showing the last topic. The upper bound also covers a list control that somehow
            // holds more items than there are topics. With the 17 topics built below, valid
            // positions run from 0 to 16.
            if (idx < 0 || idx >= _topics.Count) return;
            var topic = _topics[idx];
            // The heading reuses the same Title string that appears in the list, so one string
            // serves as both the list entry and the page heading.
            TopicTitle.Text = topic.Title;
            // The body is assigned as plain Text, so the "\n" breaks, bullet characters and
            // upper-case section lines in the topic strings appear exactly as written. Nothing in
            // them is parsed as markup or formatting.
            TopicBody.Text = topic.Body;
            // This is called for every topic, including the text-only ones whose ImageFileName is
            // null, so the picture area is updated on every selection change. Example: moving from
            // the sheet-goods topic at position 2, which has a picture, to the sheet-cut-workflow
            // topic at position 4, which has none. If no bitmap comes back for that null name, the
            // else branch clears the old picture and collapses the box.
            TryLoadTopicImage(topic.ImageFileName);
        }

        /// <summary>
        /// Shows or hides the topic picture depending on whether HelpAssets.TryLoadBitmap reports
        /// success for the given name. fileName is passed through unchanged, null included. Any
        /// false result, whatever its cause, takes the hiding branch, so a missing or unreadable
        /// image only means the topic is shown without a picture.
        /// </summary>
        private void TryLoadTopicImage(string? fileName)
        {
            // The out value is used only when the call returns true. On false, the branch below
            // ignores it.
            if (HelpAssets.TryLoadBitmap(fileName, out var bitmap))
            {
                // The new bitmap replaces whatever picture the previous topic left in the Image
                // element.
                TopicImage.Source = bitmap;
                // The box is made visible on every success because an earlier text-only topic may
                // have collapsed it. Without this line, a picture loaded after such a topic would
                // stay hidden.
                TopicImageBox.Visibility = Visibility.Visible;
            }
            else
            {
                // Clearing Source means the Image element no longer holds the previous topic's
                // bitmap. The next successful load then starts from an empty element.
                TopicImage.Source = null;
                // Collapsed is used instead of Hidden so the empty picture box takes up no layout
                // space and the body text can use the room. Hidden would still reserve the box's
                // size.
                TopicImageBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Closes the help window from its button. Nothing needs saving or resetting, because the
        /// window keeps no state other than its topic list and the current selection.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns the fixed help content as HelpTopic records in display order. That order becomes
        /// the order of titles in TopicList, and the first entry is the one shown when the window
        /// opens. Six of the 17 entries pass an image file name; the other eleven use the record's
        /// null default and show no picture. Bodies refer to other topics by quoting their titles,
        /// such as "Help → Panel mode (solid wood)", and nothing checks these references. Renaming
        /// a title therefore means updating every body that quotes it. All "\n" breaks and bullets
        /// are shown as written.
        /// </summary>
        private static List<HelpTopic> BuildTopics() => new List<HelpTopic>
        {
            new HelpTopic(
                "Welcome / Overview",
                "QuareTro turns a cut list into a real layout: how many sheets or boards you need, and where each part goes.\n\n" +
                "INPUTS\n" +
                "• Parts: name, width, height, quantity, material, grain (optional).\n" +
                "• Stock rules: sheet size, board length, kerf (saw blade width) or CNC router bit diameter, edge / start / end trims.\n\n" +
                "OUTPUTS\n" +
                "• A sheet-by-sheet (or board-by-board) diagram with each part drawn in place.\n" +
                "• A yield percentage and total stock count.\n" +
                "• An export you can hand to the cut room (CSV, PDF, printable layout).\n\n" +
                "TWO WORKFLOWS, ONE GRID\n" +
                "• Sheet Goods (plywood, MDF, melamine) — rectangular sheets nested in 2D.\n" +
                "  Cut on a table saw (Rip-first / Strict) or nest for a CNC router (CNC nest).\n" +
                "• Solid Wood (boards, lumber) — long boards, parts placed along the length.\n" +
                "Both workflows share the User Parts List grid; you choose which optimizer to run with the matching button at the top.\n\n" +
                "COVERAGE PLANNER (BETA)\n" +
                "• Settings tab → separate floor/underlayment buy estimator (room size, piece count, cost).\n" +
                "• Not tied to the Parts grid or Optimize — see Help → Coverage Planner (Beta).\n\n" +
                "TRIAL & LICENSE\n" +
                "• 14-day trial starts on first run — no key needed until it ends.\n" +
                "• Enter your purchase key: Settings tab → Trial & license → Manage license…\n" +
                "• Full details: Help → Trial & license key.",
                "welcome-splash.png"),
            new HelpTopic(
                "Getting started — your first job",
                "FIVE STEPS, EVERY JOB\n\n" +
                "1. Set stock rules. For plywood, fill in Sheet Width, Sheet Height, Kerf and Edge Trim at the top. " +
                "For solid wood, open Solid Wood Settings (brown-bordered group at the top).\n\n" +
                "2. Bring in your parts. Click Import Parts List (in the blue plywood group) and pick a CSV. " +
                "You can also type rows directly into the grid, or use Guided Demo for a slower walk-through on sample data.\n\n" +
                "3. Assign materials. Use the Material Quick Apply panel (bottom-left) — set a name filter (e.g. \"shelf\"), pick a tab (Sheet Stock or Solid Wood), then click Apply on the material you want.\n\n" +
                "4. Optimize. Click Optimize (blue group) for sheet goods OR Optimize Solid Wood (brown group) for boards. The app jumps to the Layout tab automatically when it finishes.\n\n" +
                "5. Review and export. Use the Layout tab to scroll through the sheets/boards, sanity-check placement, and export or print for the shop floor.\n\n" +
                "Stuck? The Quick Start Tutorial (yellow box) walks through the same flow with on-screen highlights, and the Guided Demo (blue box) actually runs the steps for you on sample data.",
                "getting-started-overview.png"),
            new HelpTopic(
                "Sheet Goods (plywood, MDF, melamine)",
                "WHAT THIS PATH IS FOR\n" +
                "• Rectangular panels: plywood, MDF, melamine, particle board, hardboard.\n" +
                "• Parts are nested in 2D onto sheets of the size you set.\n\n" +
                "TOP-OF-SCREEN CONTROLS\n" +
                "• Sheet Width / Sheet Height — your stock size in inches (4×8 = 48 × 96).\n" +
                "• Kerf — saw blade width. 0.125\" (1/8\") is typical for a table saw; 0.042 for a sharp track saw.\n" +
                "• Edge Trim — strip lost from the factory edge before parts can start. 0.25\" is a safe default.\n" +
                "• Sheet cut workflow — Rip-first / Strict (table saw) or CNC nest (router). See its own topic; CNC has dedicated Help topics too.\n" +
                "• Router bit — appears when CNC nest is selected; drives nest spacing (see Help → Router bits & nest spacing).\n" +
                "• Visible grain (no rotation) — global override for testing; check it to lock all parts to the listed grain direction.\n" +
                "• Import replaces current list — when checked, importing wipes the existing rows; otherwise rows are appended.\n\n" +
                "BLUE-BORDERED PLYWOOD GROUP\n" +
                "• Import Parts List — bring in a CSV.\n" +
                "• Optimize — runs sheet-goods optimization on the current grid.\n" +
                "• Import Help — opens the import format guide (CSV/TXT/spreadsheet layouts).\n\n" +
                "WHAT GOOD INPUT LOOKS LIKE\n" +
                "• Each row is a unique part (or a part + quantity).\n" +
                "• Material name matches a row in your library so cost math works.\n" +
                "• Grain is marked when it matters; the optimizer won't rotate grain-locked parts.",
                "sheet-goods-toolbar.png"),
            new HelpTopic(
                "Solid Wood (boards, lumber)",
                "WHAT THIS PATH IS FOR\n" +
                "• Boards and lumber: hard maple, oak, walnut, etc. Not plywood.\n" +
                "• Cuts are planned along the LENGTH of boards. Width comes from your stock-widths list.\n\n" +
                "BROWN-BORDERED SOLID GROUP (top of main screen)\n" +
                "• Solid Wood Settings — opens the board-specific settings on the Settings tab.\n" +
                "• Optimize Solid Wood — runs the solid optimizer on the current parts grid.\n" +
                "• Panel mode pill — shows ON or OFF; click Turn ON / Turn OFF to flip it inline.\n\n" +
                "SETTINGS TAB (board-specific)\n" +
                "• Board Length — default stock length in inches (96 = 8', 120 = 10').\n" +
                "• Kerf for boards — separate from the sheet kerf above.\n" +
                "• Far left / far right planer snipe — clean-up cut on each end of the board.\n" +
                "• Nominal Thickness — used for cost reporting (4/4, 5/4, etc.).\n" +
                "• Additional Stock Widths — comma-separated list of widths you actually buy (e.g. 3,4,5,6,8). The optimizer matches each part to the narrowest width that fits, plus your extra-width allowance.\n\n" +
                "THINGS THAT MATTER MORE ON SOLID THAN ON SHEETS\n" +
                "• Grain — almost always grain-locked, mark your rows.\n" +
                "• Extra Width per part — jointing/planing allowance, 1/16\"–1/8\" is typical.\n" +
                "• Material name — must match your library so the cost line is right.",
                "solid-wood-toolbar.png"),
            new HelpTopic(
                "Sheet cut workflow",
                "The Sheet cut workflow combobox chooses how the optimizer packs parts for how you will cut the sheet.\n" +
                "Each mode keeps its own layout — the app no longer silently swaps Rip-first and Strict results.\n\n" +
                "RIP-FIRST (COLUMN STRIPS)\n" +
                "• Packs vertical rip strips (columns), then stacks parts down each strip for crosscuts.\n" +
                "• Matches a classic rip-first table-saw sequence: full-length rip, then crosscut in the strip.\n" +
                "• Use this for fewest sheets on mixed panel jobs when cutting on a table saw.\n\n" +
                "STRICT (GUILLOTINE)\n" +
                "• Guillotine-only nests aimed at clear full-length rip and crosscut lanes when possible.\n" +
                "• Best when you want layouts that read like non-sliding-table-saw cut plans.\n" +
                "• Often uses more sheets than Rip-first — that trade-off is intentional.\n\n" +
                "CNC NEST (CABINET PARTS)\n" +
                "• Tight nesting for parts you will cut on a CNC router.\n" +
                "• Often uses fewer sheets than table-saw modes on mixed cabinet jobs.\n" +
                "• Pick a router bit; gap between parts = bit diameter (+ optional clearance).\n" +
                "• Layout shows parts only — no green saw cut lines. G-code comes from CAM.\n" +
                "• Table-saw Kerf stays separate in Sheet stock settings.\n" +
                "• Grain-locked parts still will not rotate when visible grain is on.\n\n" +
                "COMPARING MODES\n" +
                "Optimize in more than one mode and read the Layout yield banner. Advice may note that the\n" +
                "other mode would use fewer sheets — switch workflows yourself if you want that layout.\n\n" +
                "TIPS\n" +
                "• For CNC jobs: Parts screen → CNC nest, pick router bit; details in Settings → CNC router & nesting (green panel).\n" +
                "• For table-saw rip-then-cross, prefer Rip-first columns.\n" +
                "• Use Strict when guillotine cut-path clarity matters more than minimizing sheet count.\n" +
                "• You can change this any time and re-optimize without re-importing parts."),
            new HelpTopic(
                "CNC nest (cabinet parts)",
                "WHAT CNC NEST IS FOR\n" +
                "• Cabinet parts and other flat panel parts you will cut on a CNC router.\n" +
                "• Tight nesting to save sheets — often fewer sheets than table-saw modes.\n" +
                "• Planning before CAM: how many sheets, where each part goes, yield %.\n\n" +
                "WHAT IT IS NOT\n" +
                "• Not CAM software. QuareTro does not write G-code, lead-ins, tabs,\n" +
                "  or toolpaths, and cannot send a job to your machine.\n" +
                "• Not for table-saw breakdown — use Rip-first or Strict for that.\n\n" +
                "TYPICAL SHOP FLOW\n" +
                "1. Nest in QuareTro → sheet count and part positions.\n" +
                "2. Print the Layout or keep it on screen while you work in CAM.\n" +
                "3. Set up the same sheet size and bit in CAM; draw or import parts.\n" +
                "4. Generate toolpaths / G-code in CAM and run on the CNC.\n\n" +
                "STEP BY STEP IN QUARETRO\n" +
                "1. Enter or import parts (Name, Width, Height, Qty, Material, Grain).\n" +
                "2. Set sheet size and edge trim (top toolbar or Settings → Sheet stock).\n" +
                "3. Parts screen → Sheet cut workflow → CNC nest.\n" +
                "4. Pick Router bit (combo appears when CNC nest is selected).\n" +
                "5. Settings → CNC router & nesting — adjust Extra clearance if needed\n" +
                "   (often 0; add a little for vacuum hold-down or rough edges).\n" +
                "6. Turn on Visible grain for face-grade parts; mark grain on those rows.\n" +
                "7. Click Optimize (blue plywood group).\n" +
                "8. Layout tab — verify sheet count, yield, grain, and spacing summary.\n\n" +
                "CNC NEST VS TABLE SAW MODES\n" +
                "• CNC nest — routed parts; usually the densest pack.\n" +
                "• Rip-first — column strips for rip-then-crosscut on a table saw.\n" +
                "• Strict — guillotine layout for clearer saw cut paths; may use more sheets.\n" +
                "Run more than one mode and compare yield on the Layout banner.\n\n" +
                "SEE ALSO\n" +
                "• Help → Router bits & nest spacing\n" +
                "• Help → Sheet cut workflow\n" +
                "• ? icons next to Sheet cut workflow and Router bit on the Parts screen."),
            new HelpTopic(
                "Router bits & nest spacing",
                "WHY THE BIT MATTERS\n" +
                "On a CNC, the cutter must fit between parts. QuareTro leaves a gap\n" +
                "equal to your bit diameter (plus any extra clearance you set). Wrong\n" +
                "bit size = wrong spacing and wrong sheet count.\n\n" +
                "THE FORMULA\n" +
                "  Gap between parts = bit diameter + extra clearance\n\n" +
                "• Bit diameter — from the router bit you select.\n" +
                "• Extra clearance — optional; Settings → CNC router & nesting.\n" +
                "  Use 0 for a tight nest. Add 0–0.05\" if you need more room for\n" +
                "  vacuum pods, onion-skin, or tear-out.\n\n" +
                "BUILT-IN BITS\n" +
                "• 1/8\" spiral — small parts, detail work.\n" +
                "• 1/4\" compression — common default for cabinet panels.\n" +
                "• 3/8\" spiral — wider gap / heavier cuts.\n" +
                "• 1/2\" compression — large panels (diameter only affects nesting here).\n\n" +
                "WHERE TO CHANGE IT\n" +
                "• Parts screen — Router bit combo (when CNC nest is selected).\n" +
                "• Settings → CNC router & nesting (green panel) — same picker, plus\n" +
                "  clearance and custom bits.\n\n" +
                "CUSTOM BITS\n" +
                "• Add custom bit… — name + diameter in inches (e.g. 0.236 for 6 mm).\n" +
                "• Remove selected — user-added bits only; built-ins stay.\n" +
                "• Your bits and last selection are saved automatically.\n\n" +
                "KERF VS ROUTER BIT\n" +
                "Kerf Width under Sheet stock is for table saws. CNC nest uses the router\n" +
                "bit instead, so switching between CNC and saw modes does not mix them up.\n\n" +
                "TIPS\n" +
                "• Match the bit you will actually use in CAM.\n" +
                "• \"Compression\" describes how the bit cuts; nesting only needs the diameter.\n" +
                "• Grain-locked parts still will not rotate when visible grain is on.\n" +
                "• After changing bit or clearance, Optimize again."),
            new HelpTopic(
                "CNC nest FAQ",
                "CNC NEST — COMMON QUESTIONS\n\n" +
                "WHERE IS THE G-CODE?\n" +
                "• QuareTro does not generate G-code. Nest here, then create toolpaths\n" +
                "  in your CAM software and send that file to the CNC.\n\n" +
                "WHY DID SHEET COUNT CHANGE WHEN I PICKED A BIGGER BIT?\n" +
                "• A larger bit (or more clearance) needs more gap between parts, so\n" +
                "  fewer parts fit per sheet. That is normal — re-optimize after changes.\n\n" +
                "CNC USED MORE SHEETS THAN RIP-FIRST\n" +
                "• Uncommon with grain unlocked. Compare modes on the Layout banner and\n" +
                "  use the workflow that matches how you will actually cut the job.\n\n" +
                "I CHANGED KERF BUT THE CNC NEST DID NOT CHANGE\n" +
                "• CNC uses Router bit (+ clearance), not saw Kerf. Pick the matching bit\n" +
                "  or add a custom diameter in Settings → CNC router & nesting.\n\n" +
                "PARTS LOOK TOO TIGHT IN CAM\n" +
                "• Confirm bit diameter matches your CAM tool.\n" +
                "• Add Extra clearance if CAM also offsets by tool radius (double-counting)\n" +
                "  or if you need more hold-down room.\n\n" +
                "GRAIN LOOKS WRONG\n" +
                "• Turn on Visible grain, mark grain on face parts, and re-optimize.\n" +
                "  CNC nest will not rotate grain-locked parts.\n\n" +
                "WHERE ARE THE GREEN CUT LINES?\n" +
                "• Rip/cross guides are for table-saw modes only. CNC layouts show parts\n" +
                "  and grain — no saw cut lines."),
            new HelpTopic(
                "Panel mode (solid wood)",
                "Panel mode applies to SOLID WOOD jobs (boards, not plywood). It only changes which nominal board width the optimizer plans for each part.\n\n" +
                "QUICK DECISION\n" +
                "• Mixed cabinet, lots of narrow rips — OFF\n" +
                "• Wide glued panels from 6\"/8\" stock — ON\n\n" +
                "OFF — natural rip widths\n" +
                "• Each part uses stock close to its own rip width (plus Extra width).\n" +
                "• Best for rails, stiles, trim, drawer parts, and face-frame work.\n\n" +
                "ON — preferred width list (glue-up workflow)\n" +
                "• Each part maps to the next width on your list (Settings → Solid wood → Additional stock widths, e.g. 3,4,5,6,8).\n" +
                "• Best when you glue wide panels from standard board widths.\n" +
                "• Does not count glue-up labor — only picks a wider nominal board.\n\n" +
                "TIP\n" +
                "• Output too wide on a normal job? Turn Panel mode OFF, set Extra width near 0 for a test run, then re-optimize."),
            new HelpTopic(
                "Coverage Planner (Beta)",
                "WHAT IT IS FOR\n" +
                "• Estimating how many floor or underlayment pieces you need for a room.\n" +
                "• Budgeting material cost before you buy.\n" +
                "• Visualizing run direction and rough piece layout on simple room shapes.\n\n" +
                "WHAT IT IS NOT\n" +
                "• Not connected to the User Parts List grid or Optimize buttons.\n" +
                "• Not a substitute for QuareTro sheet-goods nesting or solid-wood planning.\n" +
                "• Beta / experimental — counts are planning estimates, not shop cut diagrams.\n\n" +
                "WHERE TO FIND IT\n" +
                "Settings tab → Coverage Planner (left navigation, same level as Sheet stock).\n\n" +
                "STEP BY STEP\n" +
                "1. Room shape — Rectangle for a simple box; L-shape when one corner is notched; Two-rectangle combine when the room is two overlapping rectangles.\n" +
                "2. Room length and width — always entered in feet (main rectangle for L-shape).\n" +
                "3. L-notch — width and depth of the missing corner, in feet.\n" +
                "4. Rect B (combine mode) — second rectangle size and offset, or drag it in the preview. Drag edits stay preview-only until you click Finalize (Apply to Fields). Discard Drag Preview cancels uncommitted moves.\n" +
                "5. Material piece size — length and width of one full piece (e.g. underlayment roll section or plank pack). Fields follow your working units (inches or mm).\n" +
                "6. Waste (%) — extra material for cuts, mistakes, and pattern waste.\n" +
                "7. Price per piece ($) — optional; drives estimated material cost.\n" +
                "8. Run direction — Lengthwise: material length runs with room length. Widthwise: material length runs with room width. Affects course layout.\n\n" +
                "READING THE OUTPUT\n" +
                "• Area — room square footage and one material piece area.\n" +
                "• Pieces needed — base count plus waste; L-shape and combine modes use area-based math (ceiling of room area ÷ piece area).\n" +
                "• Pattern — for rectangles: courses × pieces per course and approximate end cuts. For L-shape / combine: area-based note; course strip preview is for rectangles only.\n" +
                "• Room footprint preview — scaled room with material grid overlaid.\n" +
                "• Placement preview — row-by-row course strips (rectangle rooms only).\n\n" +
                "PREVIEW COLORS\n" +
                "• Blue — a full piece that fits without trimming.\n" +
                "• Orange — piece shortened at the end of a course, or trimmed where the room boundary (L-notch or combined outline) cuts through a piece.\n\n" +
                "TIPS\n" +
                "• Start with a rectangle if you only need a ballpark buy count.\n" +
                "• For odd floor plans, combine mode plus drag is faster than guessing offsets.\n" +
                "• Add 5–10% waste for straight runs; more for diagonal or herringbone (not modeled here).\n" +
                "• When metric display is on, material fields show mm; room size stays in feet.\n\n" +
                "SEE ALSO\n" +
                "• Help → Welcome / Overview — main cutlist workflow (Parts grid + Optimize).\n" +
                "• ? button on the Coverage Planner tab for this summary."),
            new HelpTopic(
                "Importing parts (CSV and typed)",
                "RECOMMENDED CSV COLUMNS\n" +
                "• Name — short label that shows up in the grid (e.g. SideLeft, Shelf1).\n" +
                "• Width — width of the finished part in inches.\n" +
                "• Height — height of the finished part in inches (length along the grain for solid wood).\n" +
                "• Quantity — how many of this part you need.\n" +
                "• Material — material name; match your library so cost is correct.\n" +
                "• Grain — optional. Mark when the grain direction matters.\n\n" +
                "STEP BY STEP\n" +
                "1. Click Import Parts List in the blue plywood group at the top.\n" +
                "2. Pick your CSV file.\n" +
                "3. The grid populates; the import-status banner tells you how many rows came in and whether anything was skipped.\n" +
                "4. Edit cells in place if anything needs tweaking.\n\n" +
                "IF THE FILE LOOKS WRONG (COMMON CSV GOTCHAS)\n" +
                "• After a good import, rows behave the same as if you typed them. The only trouble is at the door.\n" +
                "• First row should be headers, like:\n" +
                "    Name,Width,Length,Quantity,Material\n" +
                "    Wood part,4,20.46,3,oak\n" +
                "  Title rows above that confuse the reader.\n" +
                "• Put sizes as decimals in the CSV (1.5, 10.25). Shop fractions like 1 1/2 belong in the grid after import, not in the file.\n" +
                "• Material text that does not match the library still imports. Use Material Quick Apply, then Optimize.\n" +
                "• If Width and Length look swapped, check Settings → Interpret parts list as Length then Width.\n" +
                "• Comma, semicolon, or tab files are fine. Skipped rows show on the import banner — fix those cells in the grid.\n\n" +
                "PARTS GRID (AFTER ROWS ARE THERE)\n" +
                "• Drag column headers sideways to reorder; your order is saved for the next session.\n" +
                "• Click a header to sort by that column.\n\n" +
                "TYPING / PASTING DIRECTLY\n" +
                "• You can type a new row at the bottom of the grid, or paste tabular data straight from a spreadsheet.\n" +
                "• \"Import replaces current list\" controls whether a new import wipes existing rows or appends to them.\n\n" +
                "HELP FILE\n" +
                "• The Import Help button (in the blue plywood group) explains CSV, paste-from-Excel, and DoorCut export files — not programming field names."),
            new HelpTopic(
                "Material library and quick apply",
                "This guide explains how to assign wood or sheet types to groups of parts without " +
                "changing them one row at a time.\n\n" +
                "HOW IT WORKS\n" +
                "Two steps:\n" +
                "  1. Choose which parts — shortcut buttons or the \"or name contains:\" box.\n" +
                "  2. Click Apply on a material row in the Sheet Stock or Solid Wood tab above.\n" +
                "Shortcuts and the text box only pick which parts get the material. They never add rows " +
                "and never change Name, width, length, or quantity — only Material.\n" +
                "• Match is case-insensitive on Name. Typing shelf finds Shelf or Adjustable Shelf.\n" +
                "• Empty box: the next Apply targets every row.\n" +
                "• Read the live counter under the buttons before you click.\n\n" +
                "STEP-BY-STEP EXAMPLE (16-PART SAMPLE LIST)\n" +
                "Built-in demo: 16 rows (default Hard Maple) — side rails, shelves, back slat, drawer parts, etc.\n" +
                "1. Carcase sides — Click Sides (box fills side). Counter: 4 of 16. Click Apply.\n" +
                "2. Shelving — Click Shelves (shelf). Counter: 4 of 16. Click Apply on another row.\n" +
                "3. Cabinet back — Click Back (back). Counter: 1 of 16. Click Apply.\n" +
                "4. Drawers — Type drawer. Counter: 4 of 16. Click Apply.\n" +
                "5. Whole list — Click All parts (box clears). Counter: all 16. Next Apply hits every row.\n" +
                "Tip: Drawer side matches both side and drawer — pick the group you want each time.\n\n" +
                "AUTOMATIC SHEET SIZE AND NOMINAL THICKNESS\n" +
                "Apply also updates job stock settings (see the status line at the bottom):\n" +
                "• Sheet Stock tab — sheet width × height from the material row you clicked.\n" +
                "• Solid Wood tab — nominal thickness from the Thick column when greater than zero.\n" +
                "Kerf and edge trim come from Settings → Sheet stock, not the material row.\n\n" +
                "TROUBLESHOOTING\n" +
                "Nothing changed — Status says \"No parts matched\": spelling or try a shorter word. Blank Name rows are skipped. Wrong tab: sheet Apply does not set board thickness.\n" +
                "Wrong rows changed — Substring match is literal (back also matches Back rail). Pick a different group (Sides → Shelves) before the next material.\n" +
                "Wrong material — Your part selection stays the same; click Apply on the correct row.\n" +
                "Layout unchanged — Apply does not run Optimize. Re-run Optimize when done assigning.\n" +
                "Sheet size vs thickness — Use the tab that matches your workflow.\n" +
                "No \"Nominal thickness set to…\" — Thick column is 0 on that library row.\n" +
                "Unexpected matches — Match is anywhere in Name, not whole words.\n" +
                "Typed material by hand — Manual entry does not set sheet size or thickness.\n" +
                "Forgot to change the group — The word in the box stays until you pick another shortcut.\n" +
                "Quantity — One grid row counts as one line; counter is rows, not total pieces.\n" +
                "After import — Use shortcuts or keywords, then Apply per group as above.",
                "materials-quick-apply.png"),
            new HelpTopic(
                "Sheet width vs height",
                "QuareTro treats Sheet W and Sheet H as fixed axes — they are not\n" +
                "interchangeable labels for the same rectangle.\n\n" +
                "STANDARD 4×8 PLYWOOD\n" +
                "  • Sheet W = 48″ (short edge — across the sheet on most table saws)\n" +
                "  • Sheet H = 96″ (long factory edge; face grain usually runs this way)\n" +
                "  • Settings → Grain on sheet → Long side (96″ on 4×8) matches this.\n\n" +
                "IF YOU REVERSE THEM (96 × 48)\n" +
                "  • Same area, but the optimizer sees the stock rotated 90°.\n" +
                "  • Nesting, rip lanes, yield, and trim rules can all change.\n" +
                "  • Grain on sheet follows the larger W or H you typed — update that\n" +
                "    setting if you flip the sheet dimensions.\n\n" +
                "PARTS ARE SEPARATE\n" +
                "  • Reversing sheet size does not swap part width and length.\n" +
                "  • Settings → \"Length then Width\" only changes how you type parts.\n\n" +
                "LAYOUT DISPLAY\n" +
                "  • Portrait stock (H > W, e.g. 48×96) may draw with the long edge\n" +
                "    horizontal on screen for readability. Optimization still uses the\n" +
                "    W and H values from the material row.\n\n" +
                "TIP: Match Sheet W/H to how the sheet sits at your saw, then click Apply\n" +
                "and re-run Optimize after any change."),
            new HelpTopic(
                "Layout tab — review, export, print",
                "WHAT YOU SEE\n" +
                "• Sheet diagrams (sheet goods) or long board strips (solid wood), one per stock unit.\n" +
                "• Each part drawn in place, labeled, with grain direction shown when set.\n" +
                "• Sheet / board count, yield % and any unplaced parts called out.\n\n" +
                "WHAT TO CHECK BEFORE CUTTING\n" +
                "• Are all parts placed? An unplaced part means the parts list contains something that won't fit on the chosen stock.\n" +
                "• Does the grain direction match what your job needs?\n" +
                "• Does the sheet/board count look reasonable for the job?\n" +
                "• CNC nest: does the Strategy line show the router bit / nest spacing you expect?\n\n" +
                "EXPORT AND PRINT\n" +
                "• Use the export/report area at the top of the Layout tab to produce CSV, PDF, or printable layouts.\n" +
                "• Most shops print the diagrams and pin them near the saw.\n" +
                "• CNC shops: use the diagram as a nest map in CAM — QuareTro does not export G-code yet.\n\n" +
                "ORIENTATION TOGGLE\n" +
                "• The Settings tab has a horizontal-vs-vertical layout toggle. Pick whichever scrolls best on your monitor.",
                "layout-overview.png"),
            new HelpTopic(
                "Quick Start Tutorial vs Guided Demo",
                "QuareTro ships with TWO learning tools. They cover similar ground in different ways.\n\n" +
                "QUICK START TUTORIAL (yellow-bordered box)\n" +
                "• Text-only walk-through with three branching paths:\n" +
                "    – Full Tour (~6 short steps, both workflows).\n" +
                "    – Sheet Goods (~9 in-depth steps for plywood).\n" +
                "    – Solid Wood (~9 in-depth steps for boards).\n" +
                "• Highlights the relevant control on each step (sheet-size boxes, workflow combo, group borders, Panel mode pill, etc.).\n" +
                "• Does NOT touch your data. Safe to leave open while you click around.\n" +
                "• Restart any time from Settings → Restart Quick Start Tutorial.\n\n" +
                "GUIDED DEMO (blue-bordered box)\n" +
                "• 9-step interactive demo. Loads sample parts and actually performs edits and optimizations as you click Next.\n" +
                "• Best when you want to see the full flow run live without committing real data.\n" +
                "• Start it from the \"Guided Demo (3-5 min)\" button at the top of the main screen.\n\n" +
                "WHEN TO USE WHICH\n" +
                "• Brand new to QuareTro → Guided Demo first, then Quick Start for whichever workflow you'll actually run.\n" +
                "• Coming back after a while and just need a refresher → Quick Start, Full Tour path."),
            new HelpTopic(
                "Common pitfalls / FAQ",
                "WRONG KERF\n" +
                "• 0 kerf packs parts too tightly and your finished sizes will come out small. When in doubt, use 0.125\" for sheet goods and your real bandsaw / table-saw kerf for solid wood.\n\n" +
                "WRONG MATERIAL ON EVERY ROW\n" +
                "• Use the \"Part name contains\" filter in Material Quick Apply before clicking Apply, so only the rows you mean get the new material.\n\n" +
                "PANEL MODE ON WHEN IT SHOULDN'T BE\n" +
                "• Mixed cabinet / narrow rips: Panel mode OFF. Wide glued panels from 6\"/8\" stock: ON.\n" +
                "• See Help → Panel mode (solid wood) or the ? next to the panel pill.\n\n" +
                "GRAIN IGNORED\n" +
                "• The global \"Visible grain (no rotation)\" checkbox is for quick tests only. For real jobs, mark grain per row.\n\n" +
                "WIDE OUTPUT ON SOLID-WOOD JOBS\n" +
                "• Almost always Panel mode. Turn it OFF for narrow-board jobs (rails, stiles, trim).\n\n" +
                "CLICKING THE WRONG OPTIMIZE BUTTON\n" +
                "• The blue group's Optimize is for SHEET GOODS. The brown group's Optimize Solid Wood is for BOARDS. They use different math and different stock rules.\n\n" +
                "CNC: WHERE IS THE G-CODE?\n" +
                "• CNC nest only packs parts. It does not write G-code or talk to the machine. Nest here, then toolpath in CAM. See Help → CNC nest / CNC nest FAQ.\n\n" +
                "CNC: KERF DIDN'T CHANGE THE NEST\n" +
                "• In CNC nest, spacing comes from Router bit (+ Extra clearance), not the saw Kerf field. Pick the bit that matches your tool.\n\n" +
                "PARTS LIST GETTING WIPED ON IMPORT\n" +
                "• Uncheck \"Import replaces current list\" if you want imports to APPEND to existing rows.\n\n" +
                "CSV IMPORT LOOKS WRONG\n" +
                "• Headers on row 1. No title block above them.\n" +
                "• Sizes as decimals in the file (1.5), not 1 1/2.\n" +
                "• Odd material names are OK — Apply from the library, then Optimize.\n" +
                "• Width/Length swapped: Settings → Length then Width.\n" +
                "• See Help → Importing parts (CSV and typed).\n\n" +
                "WHERE DID THE LAYOUT GO?\n" +
                "• After Optimize, the app jumps to the Layout tab automatically. Use the left navigation (User Parts List / Layout / Settings) to come back.\n\n" +
                "COVERAGE PLANNER VS OPTIMIZE\n" +
                "• Coverage Planner (Settings tab, Beta) estimates flooring/underlayment for a room shape.\n" +
                "• It does not read your Parts grid and is not a cabinet layout tool. See Help → Coverage Planner (Beta).\n\n" +
                "WHERE DO I ENTER MY LICENSE KEY?\n" +
                "• Go to the Settings tab (left navigation).\n" +
                "• Find Trial & license near the top of Global settings.\n" +
                "• Click Manage license… and paste the key from your purchase email, then Activate.\n" +
                "• During the 14-day trial the app opens without asking for a key. After the trial ends, a license window appears at startup until you activate.\n" +
                "• See Help → Trial & license key."),
            new HelpTopic(
                "Trial & license key",
                "14-DAY TRIAL\n" +
                "• The first time you run QuareTro on this PC, a 14-day trial starts automatically.\n" +
                "• No credit card. No key required during the trial — the main window opens right away.\n" +
                "• When the trial ends, QuareTro asks for a license key before you can continue.\n\n" +
                "WHERE TO ENTER YOUR KEY (WHILE TRIAL IS STILL ACTIVE)\n" +
                "1. Open the Settings tab (left side of the app).\n" +
                "2. Look for Trial & license (status text shows days left).\n" +
                "3. Click Manage license…\n" +
                "4. Paste the full license key from your purchase email (long string, usually with dashes).\n" +
                "5. Click Activate (internet required once).\n\n" +
                "AFTER THE TRIAL ENDS\n" +
                "• A license window appears when you start the app.\n" +
                "• Paste the same key and Activate, or Quit.\n\n" +
                "TIPS\n" +
                "• Save your purchase email / key — you need it again if you reinstall Windows or move to a new PC.\n" +
                "• Buy from lannotro.example only. Checkout is through Creem.\n" +
                "• Questions: sales@lannotro.example"),
        };

        /// <summary>
        /// A positional record describing one topic. Title is both the list entry and the heading,
        /// Body is the plain-text page, and ImageFileName, which defaults to null, names the
        /// picture handed to HelpAssets. Positional record properties are init-only, so an entry
        /// cannot be changed after BuildTopics creates it. The record is private and nested, so
        /// only this window creates or reads topics.
        /// </summary>
        private record HelpTopic(string Title, string Body, string? ImageFileName = null);
    }
}
