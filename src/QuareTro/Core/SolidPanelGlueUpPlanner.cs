/*
 * Turns a list of panel rows into a glue-up plan for solid-wood panels. Build first works out
 * strip and stick sizes from the settings. It then expands each row into one instance per copy,
 * picks the orientation that needs fewer rips, and asks ComputePanelsPerBlank how many panels fit
 * end to end on a stick. Instances with matching glue geometry, compared through GlueGeometryKey,
 * are packed in row and copy order onto numbered blanks, so one blank can hold panels from
 * different rows. A final pass over the input rows builds per-row summaries from the finished
 * blank list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuareTro.Core
{
    /// <summary>
    /// Plans glued-up solid panels: strips ripped from stock boards, multiple
    /// panel blanks per glue-up stick.
    /// </summary>
    public static class SolidPanelGlueUpPlanner
    {
        /// <summary>
        /// One requested panel row; a Quantity below 1 is planned as a single copy.
        /// </summary>
        public sealed class GlueUpPanelInput
        {
            public int RowNumber { get; set; }
            public string PartName { get; set; } = string.Empty;
            public int Quantity { get; set; }
            public double Width { get; set; }
            public double Length { get; set; }
        }

        /// <summary>
        /// Placement of one panel copy on a blank; the first panel sits at StartAlongStick 0 and
        /// each next one sits one pitch further, where pitch is the on-blank panel length plus the
        /// crosscut spacing.
        /// </summary>
        public sealed class GlueUpPanelOnBlank
        {
            public int RowNumber { get; set; }
            public string PartName { get; set; } = string.Empty;
            public int CopyIndex { get; set; }
            public int CopyTotal { get; set; }
            public double StartAlongStick { get; set; }
            public double LengthOnBlank { get; set; }
            public double WidthOnBlank { get; set; }
        }

        /// <summary>
        /// One glue-up stick; its row number and part name come from its first panel, while rip
        /// count, orientation, width and length-joint flag are shared by every panel on it.
        /// </summary>
        public sealed class GlueUpBlank
        {
            public int BlankNumber { get; set; }
            public int RowNumber { get; set; }
            public string PartName { get; set; } = string.Empty;
            public int RipCount { get; set; }
            public bool VerticalGlueJoints { get; set; }
            public double BlankLength { get; set; }
            public double BlankWidth { get; set; }
            public bool NeedsLengthJoint { get; set; }
            public int RawBoardsToPurchase { get; set; }
            public List<GlueUpPanelOnBlank> Panels { get; set; } = new List<GlueUpPanelOnBlank>();
        }

        public sealed class PanelGlueUpSummary
        {
            public int RowNumber { get; set; }
            public string PartName { get; set; } = string.Empty;
            public int Quantity { get; set; }
            public double PanelWidth { get; set; }
            public double PanelLength { get; set; }
            public int RipCount { get; set; }
            public int GlueUpBlanks { get; set; }
            public int PanelsPerBlank { get; set; }
            public int TotalBoards { get; set; }
        }

        /// <summary>
        /// Settings as Build actually used them after defaults and clamping, together with the
        /// blanks and per-row summaries.
        /// </summary>
        public sealed class SolidPanelGlueUpPlan
        {
            public double NominalFaceWidth { get; set; }
            public double StripNetWidth { get; set; }
            public double NominalStickLength { get; set; }
            public double EffectiveStickLength { get; set; }
            public double TrimPerEnd { get; set; }
            public double SawKerf { get; set; }
            public double CrosscutGap { get; set; }
            public double CrosscutSpacing { get; set; }
            public List<PanelGlueUpSummary> PanelSummaries { get; set; } = new List<PanelGlueUpSummary>();
            public List<GlueUpBlank> GlueUpBlanks { get; set; } = new List<GlueUpBlank>();

            public int TotalBoards => GlueUpBlanks.Sum(b => b.RawBoardsToPurchase);

            /// <summary>
            /// Board feet from the face area of each purchased board, for example 8.5 by 96 gives
            /// 816 / 144, about 5.67 per board.
            /// </summary>
            public double TotalBoardFeet => TotalBoards * NominalFaceWidth * NominalStickLength / 144.0;
        }

        /// <summary>
        /// Working record for one panel copy, holding its chosen orientation and packing data
        /// between the expansion and packing steps.
        /// </summary>
        private sealed class PanelInstance
        {
            public int RowNumber { get; set; }
            public string PartName { get; set; } = string.Empty;
            public int CopyIndex { get; set; }
            public int CopyTotal { get; set; }
            public double PanelWidth { get; set; }
            public double PanelLength { get; set; }
            public int RipCount { get; set; }
            public bool VerticalGlueJoints { get; set; }
            public double PanelLengthOnBlank { get; set; }
            public double PanelWidthOnBlank { get; set; }
            public bool NeedsLengthJoint { get; set; }
            public int PanelsPerBlank { get; set; }
        }

        /// <summary>
        /// Grouping key for panels that can share a blank; the on-blank sizes count as equal within
        /// 1e-6 rather than needing an exact match.
        /// </summary>
        private sealed class GlueGeometryKey : IEquatable<GlueGeometryKey>
        {
            public int RipCount { get; set; }
            public bool VerticalGlueJoints { get; set; }
            public double PanelLengthOnBlank { get; set; }
            public double PanelWidthOnBlank { get; set; }
            public bool NeedsLengthJoint { get; set; }

            public bool Equals(GlueGeometryKey other)
            {
                if (other == null) return false;
                return RipCount == other.RipCount
                    && VerticalGlueJoints == other.VerticalGlueJoints
                    && Math.Abs(PanelLengthOnBlank - other.PanelLengthOnBlank) < 1e-6
                    && Math.Abs(PanelWidthOnBlank - other.PanelWidthOnBlank) < 1e-6
                    && NeedsLengthJoint == other.NeedsLengthJoint;
            }

            public override bool Equals(object obj) => Equals(obj as GlueGeometryKey);

            public override int GetHashCode()
            {
                unchecked
                {
                    // Mixes the fields with the multiplier 397; unchecked lets the products wrap
                    // instead of throwing on overflow.
                    int hash = RipCount;
                    hash = (hash * 397) ^ VerticalGlueJoints.GetHashCode();
                    hash = (hash * 397) ^ PanelLengthOnBlank.GetHashCode();
                    hash = (hash * 397) ^ PanelWidthOnBlank.GetHashCode();
                    hash = (hash * 397) ^ NeedsLengthJoint.GetHashCode();
                    return hash;
                }
            }
        }

        public static SolidPanelGlueUpPlan Build(
            IReadOnlyList<GlueUpPanelInput> panels,
            double glueStickNominal,
            double trimEdge,
            double trimEnd,
            double sawKerf,
            double crosscutGap,
            bool useMetricDisplay,
            double? nominalFaceWidth = null)
        {
            // With no override above 1e-6, the face width falls back to 8.5, or to 212.5 in metric
            // mode.
            double defaultFace = useMetricDisplay ? 212.5 : 8.5;
            double nominalFace = (nominalFaceWidth.HasValue && nominalFaceWidth.Value > 1e-6)
                ? nominalFaceWidth.Value
                : defaultFace;

            // Edge trim comes off both edges of a board and end trim off both ends; the 1e-6 floor
            // keeps the later divisions finite when the trims use up the stock. Example: face 8.5
            // with edge trim 0.25 gives 8.0 strips; stick 96 with end trim 0.25 gives 95.5.
            double stripNetWidth = Math.Max(nominalFace - 2.0 * trimEdge, 1e-6);
            double effectiveStick = Math.Max(glueStickNominal - 2.0 * trimEnd, 1e-6);
            // A negative kerf or gap counts as zero; the spacing between neighbouring panels on a
            // stick is the sum of the two.
            double kerf = Math.Max(0, sawKerf);
            double crosscut = Math.Max(0, crosscutGap);
            double crosscutSpacing = kerf + crosscut;

            var plan = new SolidPanelGlueUpPlan
            {
                NominalFaceWidth = nominalFace,
                StripNetWidth = stripNetWidth,
                NominalStickLength = glueStickNominal,
                EffectiveStickLength = effectiveStick,
                TrimPerEnd = trimEnd,
                SawKerf = kerf,
                CrosscutGap = crosscut,
                CrosscutSpacing = crosscutSpacing
            };

            // With no input the plan still carries the resolved settings but has no blanks or
            // summaries.
            if (panels == null || panels.Count == 0)
                return plan;

            var instances = new List<PanelInstance>();
            foreach (var p in panels)
            {
                int quantity = Math.Max(1, p.Quantity);
                double width = p.Width;
                double length = p.Length;

                // Compares the rips needed with joints running along the panel length against
                // joints running across it; the smaller count wins, and a tie keeps the unrotated
                // layout. Example: 20 by 30 with 8.0 strips gives 3 against 4, so the plan uses
                // three rips with 30 along the stick.
                int ripsIfNotRotated = (int)Math.Ceiling(width / stripNetWidth);
                int ripsIfRotated = (int)Math.Ceiling(length / stripNetWidth);
                bool verticalJoints = ripsIfNotRotated <= ripsIfRotated;
                int ripCount = verticalJoints ? ripsIfNotRotated : ripsIfRotated;
                double panelLengthOnBlank = verticalJoints ? length : width;
                double panelWidthOnBlank = verticalJoints ? width : length;
                // A panel longer than the usable stick, beyond a 1e-6 tolerance, needs boards
                // joined end to end.
                bool needsLengthJoint = panelLengthOnBlank > effectiveStick + 1e-6;
                int panelsPerBlank = ComputePanelsPerBlank(
                    effectiveStick,
                    panelLengthOnBlank,
                    crosscutSpacing,
                    needsLengthJoint);

                // Each copy becomes its own instance, so copies of one row can spread over several
                // blanks.
                for (int i = 1; i <= quantity; i++)
                {
                    instances.Add(new PanelInstance
                    {
                        RowNumber = p.RowNumber,
                        PartName = p.PartName,
                        CopyIndex = i,
                        CopyTotal = quantity,
                        PanelWidth = width,
                        PanelLength = length,
                        RipCount = ripCount,
                        VerticalGlueJoints = verticalJoints,
                        PanelLengthOnBlank = panelLengthOnBlank,
                        PanelWidthOnBlank = panelWidthOnBlank,
                        NeedsLengthJoint = needsLengthJoint,
                        PanelsPerBlank = panelsPerBlank
                    });
                }
            }

            // Blank numbers start at 1 and keep counting across all geometry groups.
            int blankNumber = 0;
            // Only panels that agree on every key field are packed together, so rows with the same
            // geometry share blanks.
            foreach (var geometryGroup in instances.GroupBy(i => new GlueGeometryKey
            {
                RipCount = i.RipCount,
                VerticalGlueJoints = i.VerticalGlueJoints,
                PanelLengthOnBlank = i.PanelLengthOnBlank,
                PanelWidthOnBlank = i.PanelWidthOnBlank,
                NeedsLengthJoint = i.NeedsLengthJoint
            }))
            {
                var first = geometryGroup.First();
                // Capacity and pitch come from the first instance; the key makes the on-blank
                // length and joint flag match across the group, and these plus shared settings are
                // all that panelsPerBlank depends on.
                int panelsPerBlank = first.PanelsPerBlank;
                double pitch = first.PanelLengthOnBlank + crosscutSpacing;
                // Sorting by row and then copy keeps each row's copies together and in sequence on
                // consecutive blanks.
                var queue = geometryGroup.OrderBy(i => i.RowNumber).ThenBy(i => i.CopyIndex).ToList();

                while (queue.Count > 0)
                {
                    blankNumber++;
                    // Fills each blank up to capacity, so the last blank of a group may hold fewer
                    // panels. Example: 7 copies at 3 per blank give blanks of 3, 3 and 1.
                    int take = Math.Min(queue.Count, panelsPerBlank);
                    var batch = queue.GetRange(0, take);
                    queue.RemoveRange(0, take);

                    var panelsOnBlank = new List<GlueUpPanelOnBlank>(take);
                    for (int i = 0; i < take; i++)
                    {
                        var inst = batch[i];
                        panelsOnBlank.Add(new GlueUpPanelOnBlank
                        {
                            RowNumber = inst.RowNumber,
                            PartName = inst.PartName,
                            CopyIndex = inst.CopyIndex,
                            CopyTotal = inst.CopyTotal,
                            StartAlongStick = i * pitch,
                            LengthOnBlank = inst.PanelLengthOnBlank,
                            WidthOnBlank = inst.PanelWidthOnBlank
                        });
                    }

                    // The first panel names the blank, even when later panels on it come from
                    // other rows.
                    var lead = panelsOnBlank[0];
                    // BlankLength is always the usable stick length, not the combined length of
                    // the panels placed on it.
                    plan.GlueUpBlanks.Add(new GlueUpBlank
                    {
                        BlankNumber = blankNumber,
                        RowNumber = lead.RowNumber,
                        PartName = lead.PartName,
                        RipCount = first.RipCount,
                        VerticalGlueJoints = first.VerticalGlueJoints,
                        BlankLength = effectiveStick,
                        BlankWidth = first.PanelWidthOnBlank,
                        NeedsLengthJoint = first.NeedsLengthJoint,
                        // A length-jointed strip is glued up from boards joined end to end, so each
                        // rip takes as many boards as the panel length needs usable sticks.
                        RawBoardsToPurchase = first.RipCount * (first.NeedsLengthJoint
                            ? (int)Math.Ceiling(first.PanelLengthOnBlank / effectiveStick)
                            : 1),
                        Panels = panelsOnBlank
                    });
                }
            }

            // The summary pass works out the orientation and packing choice again for each input
            // row instead of reading it back from the instances.
            foreach (var p in panels)
            {
                int quantity = Math.Max(1, p.Quantity);
                double width = p.Width;
                double length = p.Length;
                int ripsIfNotRotated = (int)Math.Ceiling(width / stripNetWidth);
                int ripsIfRotated = (int)Math.Ceiling(length / stripNetWidth);
                bool verticalJoints = ripsIfNotRotated <= ripsIfRotated;
                int ripCount = verticalJoints ? ripsIfNotRotated : ripsIfRotated;
                double panelLengthOnBlank = verticalJoints ? length : width;
                bool needsLengthJoint = panelLengthOnBlank > effectiveStick + 1e-6;
                int panelsPerBlank = ComputePanelsPerBlank(
                    effectiveStick,
                    panelLengthOnBlank,
                    crosscutSpacing,
                    needsLengthJoint);

                // The blank count includes blanks this row shares with other rows, but the board
                // total takes only blanks that hold nothing but this row, so boards on mixed
                // blanks appear in no summary although the plan total includes them.
                int blanksForRow = plan.GlueUpBlanks.Count(b => b.Panels.Any(pn => pn.RowNumber == p.RowNumber));
                int purchaseForRow = plan.GlueUpBlanks
                    .Where(b => b.Panels.All(pn => pn.RowNumber == p.RowNumber))
                    .Sum(b => b.RawBoardsToPurchase);

                plan.PanelSummaries.Add(new PanelGlueUpSummary
                {
                    RowNumber = p.RowNumber,
                    PartName = p.PartName,
                    Quantity = quantity,
                    PanelWidth = width,
                    PanelLength = length,
                    RipCount = ripCount,
                    GlueUpBlanks = blanksForRow,
                    PanelsPerBlank = panelsPerBlank,
                    TotalBoards = purchaseForRow
                });
            }

            return plan;
        }

        /// <summary>
        /// Panels that fit along one glue-up stick. Length joints (panel longer than
        /// the usable stick) are one panel per blank.
        /// </summary>
        public static int ComputePanelsPerBlank(
            double usableStickLength,
            double panelLengthOnBlank,
            double crosscutSpacing,
            bool needsLengthJoint)
        {
            // A length-jointed panel, or a panel or stick length of about zero, gets one panel per
            // blank.
            if (needsLengthJoint || panelLengthOnBlank <= 1e-6 || usableStickLength <= 1e-6)
                return 1;

            double pitch = panelLengthOnBlank + crosscutSpacing;
            if (pitch <= 1e-6)
                return 1;

            // The spacing is added to the stick length because n panels need only n − 1 cuts
            // between them. Example: stick 95.5, panel 30 and spacing 0.125 give floor(95.625 /
            // 30.125) = 3, which uses 90.25 of the stick.
            return Math.Max(1, (int)Math.Floor((usableStickLength + crosscutSpacing) / pitch));
        }
    }
}
