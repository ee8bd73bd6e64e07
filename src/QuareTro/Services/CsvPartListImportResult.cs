/*
 * Holds the outcome of a CSV part-list import: one row per accepted part with its name, quantity
 * (1 unless set), width, height, species and grain flag, plus the collected error messages and a
 * count of skipped rows.
 */
using System.Collections.Generic;

namespace QuareTro.Services
{
    public sealed class CsvImportPartRow
    {
        public string Name { get; set; } = string.Empty;
        public int Quantity { get; set; } = 1;
        public double Width { get; set; }
        public double Height { get; set; }
        public string MaterialSpecies { get; set; } = string.Empty;
        public bool HasVisibleGrain { get; set; }
    }

    public sealed class CsvPartListImportResult
    {
        public List<CsvImportPartRow> Rows { get; } = new List<CsvImportPartRow>();
        public List<string> Errors { get; } = new List<string>();
        public int SkippedRowCount { get; set; }
    }
}
