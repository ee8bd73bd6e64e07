/*
 * Reads a delimited part list from disk into a CsvPartListImportResult. The first line picks the
 * delimiter and is scanned for column roles, with positional columns used when no width header is
 * found. Each later line is split, and its width and height are turned into invariant decimal text
 * and parsed. Valid rows are merged by name and size once all lines are read. Skipped rows are
 * counted in SkippedRowCount and described in Errors, which stops taking row messages once it
 * holds 12 entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace QuareTro.Services
{
    public static class CsvPartListImporter
    {
        /// <summary>
        /// Matches a comma-only number grouped in threes, such as 1,234 or 12,345,678, so
        /// NormalizeDecimal treats those commas as thousands separators; 12,5 and 1,23 do not match
        /// and become decimals.
        /// </summary>
        private static readonly Regex UsThousandsGroupsCommaOnly =
            new Regex(@"^\d{1,3}(,\d{3})+$", RegexOptions.CultureInvariant);
        public static CsvPartListImportResult ImportFromFile(string filePath)
        {
            var result = new CsvPartListImportResult();
            if (string.IsNullOrWhiteSpace(filePath) || !System.IO.File.Exists(filePath))
            {
                result.Errors.Add("File not found.");
                return result;
            }

            string[] lines;
            try
            {
                lines = System.IO.File.ReadAllLines(filePath);
            }
            catch (Exception ex)
            {
                result.Errors.Add(ex.Message);
                return result;
            }

            if (lines.Length < 1)
            {
                result.Errors.Add("File is empty.");
                return result;
            }

            // Drops a leading byte order mark character so the first header compares cleanly
            // against the keyword checks below.
            if (lines[0].Length > 0 && lines[0][0] == '\uFEFF')
            {
                lines[0] = lines[0].TrimStart('\uFEFF');
            }

            char delimiter = DetectDelimiter(lines[0]);
            string[] headers = SplitCsvLine(lines[0], delimiter);

            // Detect column positions
            int nameIdx = -1, widthIdx = -1, heightIdx = -1, grainIdx = -1, qtyIdx = -1, matIdx = -1;
            for (int i = 0; i < headers.Length; i++)
            {
                // The first test in the chain that matches decides a header's role, so a header
                // containing id, name or part is always the name column; when several headers
                // share a role, the rightmost one wins because the index is overwritten.
                string h = headers[i].Trim(new[] { ' ', '"' }).ToLowerInvariant();
                if ((h.Contains("id") && !h.Contains("width")) || h.Contains("name") || h.Contains("part")) nameIdx = i;
                else if (h.Contains("width") || h.Equals("w")) widthIdx = i;
                else if (h.Contains("height") || h.Equals("h") || h.Contains("length") || h.Equals("l")) heightIdx = i;
                else if (h.Contains("grain")) grainIdx = i;
                else if (h.Contains("qty") || h.Contains("quantity")) qtyIdx = i;
                else if (h.Contains("material") || h.Contains("species")) matIdx = i;
            }

            // A first line with none of the name, width or height keywords is treated as data and
            // parsed as row 1.
            bool hasHeader = nameIdx != -1 || widthIdx != -1 || heightIdx != -1;

            // Without a width header the layout is guessed by position: two columns are width then
            // height, and three or more are name, width, height. A single column leaves width
            // unset and fails the check below.
            if (widthIdx == -1)
            {
                if (headers.Length == 2)
                {
                    widthIdx = 0;
                    heightIdx = 1;
                }
                else if (headers.Length >= 3)
                {
                    nameIdx = 0;
                    widthIdx = 1;
                    heightIdx = 2;
                }
            }

            if (widthIdx == -1 || heightIdx == -1)
            {
                result.Errors.Add("Could not find required Width and Height/Length columns.");
                result.Errors.Add(
                    "Expected headers include: Part Name, Width, Height (or Length), Quantity, Material, Grain.");
                result.Errors.Add("Use Import Help for the DoorCut JSON layout (optiply.sheetparts.v1).");
                return result;
            }

            var parsed = new List<CsvImportPartRow>();
            for (int i = hasHeader ? 1 : 0; i < lines.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(lines[i])) continue;

                string[] cols = SplitCsvLine(lines[i], delimiter);
                try
                {
                    // maxIdx covers every column the row must supply; grain is left out, so a
                    // short row only loses its grain flag.
                    int maxIdx = Math.Max(widthIdx, heightIdx);
                    if (nameIdx != -1) maxIdx = Math.Max(maxIdx, nameIdx);
                    if (qtyIdx != -1) maxIdx = Math.Max(maxIdx, qtyIdx);
                    if (matIdx != -1) maxIdx = Math.Max(maxIdx, matIdx);
                    if (cols.Length <= maxIdx)
                    {
                        result.SkippedRowCount++;
                        // Row messages stop once Errors has 12 entries, but SkippedRowCount still
                        // counts every skipped line; i + 1 is the 1-based line number in the file,
                        // header included.
                        if (result.Errors.Count < 12)
                            result.Errors.Add($"Row {i + 1}: not enough columns.");
                        continue;
                    }

                    string name = nameIdx != -1 ? cols[nameIdx].Trim().Trim('"') : $"Part {parsed.Count + 1}";
                    // Only digits, periods and commas are kept before normalizing, so "24 in"
                    // becomes 24; a cell with no digits normalizes to "0" and the positive-size
                    // check then skips the row.
                    string widthStr = NormalizeDecimal(new string(cols[widthIdx].Trim(new[] { ' ', '"' })
                        .Where(c => char.IsDigit(c) || c == '.' || c == ',').ToArray()));
                    string heightStr = NormalizeDecimal(new string(cols[heightIdx].Trim(new[] { ' ', '"' })
                        .Where(c => char.IsDigit(c) || c == '.' || c == ',').ToArray()));

                    // A missing, non-integer or non-positive quantity falls back to 1 rather than
                    // skipping the row.
                    int qty = 1;
                    if (qtyIdx != -1 && qtyIdx < cols.Length &&
                        int.TryParse(cols[qtyIdx].Trim(new[] { ' ', '"' }), out int parsedQty) && parsedQty > 0)
                        qty = parsedQty;

                    if (!double.TryParse(widthStr, NumberStyles.Any, CultureInfo.InvariantCulture, out double width) ||
                        !double.TryParse(heightStr, NumberStyles.Any, CultureInfo.InvariantCulture, out double height) ||
                        width <= 0 || height <= 0)
                    {
                        result.SkippedRowCount++;
                        if (result.Errors.Count < 12)
                            result.Errors.Add($"Row {i + 1}: invalid width or height.");
                        continue;
                    }

                    bool grain = false;
                    if (grainIdx != -1 && grainIdx < cols.Length)
                    {
                        string g = cols[grainIdx].Trim(new[] { ' ', '"' }).ToLowerInvariant();
                        // Grain is on for yes, true, 1 or any text containing grain; anything
                        // else, including an empty cell, is off.
                        grain = g.Equals("yes") || g.Equals("true") || g.Equals("1") || g.Contains("grain");
                    }

                    string material = string.Empty;
                    if (matIdx != -1 && matIdx < cols.Length)
                        material = cols[matIdx].Trim().Trim('"').Trim();

                    if (string.IsNullOrWhiteSpace(name)) name = $"Part {parsed.Count + 1}";
                    parsed.Add(new CsvImportPartRow
                    {
                        Name = name,
                        Width = width,
                        Height = height,
                        Quantity = qty,
                        HasVisibleGrain = grain,
                        MaterialSpecies = material ?? string.Empty
                    });
                }
                catch (Exception ex)
                {
                    result.SkippedRowCount++;
                    if (result.Errors.Count < 12)
                        result.Errors.Add($"Row {i + 1}: {ex.Message}");
                }
            }

            foreach (var row in ConsolidateRows(parsed))
                result.Rows.Add(row);

            return result;
        }

        /// <summary>Merge rows with the same name and W×H (sum quantities).</summary>
        public static IEnumerable<CsvImportPartRow> ConsolidateRows(IEnumerable<CsvImportPartRow> rows)
        {
            // The comparer ignores case, so Shelf and SHELF at the same size merge and keep the
            // first row's spelling and grain flag.
            var byKey = new Dictionary<string, CsvImportPartRow>(StringComparer.OrdinalIgnoreCase);
            foreach (CsvImportPartRow row in rows)
            {
                // The key joins name, width and height with a control character; R formatting
                // writes each double's round-trip text, so 12 and 12.0 share a key while 12.0001
                // does not.
                var key = string.Format("{0}\u001F{1:R}\u001F{2:R}", row.Name, row.Width,
                    row.Height);
                if (!byKey.TryGetValue(key, out CsvImportPartRow existing))
                {
                    byKey[key] = new CsvImportPartRow
                    {
                        Name = row.Name,
                        Width = row.Width,
                        Height = row.Height,
                        Quantity = row.Quantity,
                        HasVisibleGrain = row.HasVisibleGrain,
                        MaterialSpecies = row.MaterialSpecies
                    };
                }
                else
                {
                    existing.Quantity += row.Quantity;
                    // Material is taken from a later duplicate only when the kept row has none; a
                    // differing non-blank material is ignored.
                    if (!string.IsNullOrWhiteSpace(row.MaterialSpecies) &&
                        string.IsNullOrWhiteSpace(existing.MaterialSpecies))
                        existing.MaterialSpecies = row.MaterialSpecies;
                }
            }

            return byKey.Values;
        }

        public static char DetectDelimiter(string firstLine)
        {
            int commas = firstLine.Count(c => c == ',');
            int semicolons = firstLine.Count(c => c == ';');
            int tabs = firstLine.Count(c => c == '\t');

            // Semicolon must strictly outnumber both others and tab must outnumber commas, so ties
            // go to comma: a header with one tab and one comma splits on commas.
            if (semicolons > commas && semicolons > tabs) return ';';
            if (tabs > commas) return '\t';
            return ',';
        }

        public static string NormalizeDecimal(string number)
        {
            // Empty input yields "0". With both separators present, the rightmost one is the
            // decimal point, so 1.234,5 and 1,234.5 both become 1234.5.
            if (string.IsNullOrEmpty(number)) return "0";
            bool hasComma = number.Contains(",");
            bool hasPeriod = number.Contains(".");

            if (hasComma && hasPeriod)
            {
                if (number.LastIndexOf(',') >= number.LastIndexOf('.'))
                    return number.Replace(".", "").Replace(',', '.');
                return number.Replace(",", "");
            }

            // A lone comma is a thousands separator only in the grouped form: 1,234 becomes 1234,
            // while 12,5 becomes 12.5. Text with only periods is returned unchanged.
            if (hasComma)
            {
                if (!UsThousandsGroupsCommaOnly.IsMatch(number))
                    return number.Replace(',', '.');
                return number.Replace(",", "");
            }

            return number;
        }

        public static string[] SplitCsvLine(string line, char delimiter)
        {
            var fields = new List<string>();
            var current = new StringBuilder();
            // Quote characters toggle quoted mode and are not copied. Inside quotes, a doubled
            // quote adds one literal quote and a delimiter is kept as text.
            bool inQuotes = false;

            for (int j = 0; j < line.Length; j++)
            {
                char c = line[j];
                if (c == '"')
                {
                    if (inQuotes && j + 1 < line.Length && line[j + 1] == '"')
                    {
                        current.Append('"');
                        j++;
                    }
                    else inQuotes = !inQuotes;
                }
                else if (c == delimiter && !inQuotes)
                {
                    fields.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }

            // The last field is added after the loop, so the result always has at least one entry
            // and a trailing delimiter yields an empty final field; fields are not trimmed here.
            fields.Add(current.ToString());
            return fields.ToArray();
        }
    }
}
