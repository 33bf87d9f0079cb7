/*
 * Converts a fixed-width data file into CSV, using a definition file of the same base name to
 * describe its columns. The first pass over the .dfn file builds three lists of column names,
 * widths and null markers, which stay aligned by index. The second pass slices each .dat line into
 * fields by those widths, in order. Each field is then blanked if it equals its null marker,
 * normalised if numeric, quoted if needed, and written to a .csv beside the input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Convert_ASEG_GDF2_to_CSV
{
    internal sealed class ASEGConverter
    {

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("Usage: aseg_dfn_to_csv.exe <filename.dfn>");
                return;
            }

            string dfnPath = args[0];
            // Keeping the directory places the .dat and .csv beside the .dfn, so data/survey.dfn
            // pairs with data/survey.dat and writes data/survey.csv.
            string baseName = Path.Combine(Path.GetDirectoryName(dfnPath), Path.GetFileNameWithoutExtension(dfnPath));
            string datPath = baseName + ".dat";
            string csvPath = baseName + ".csv";

            if (!File.Exists(datPath))
            {
                Console.WriteLine("DAT file not found: " + datPath);
                return;
            }

            // Entry i of each list describes the same column, so every Add below must happen once
            // per column in all three lists.
            List<string> columnNames = new List<string>();
            List<int> columnWidths = new List<int>();
            List<string> nullValues = new List<string>();

            foreach (string line in File.ReadLines(dfnPath))
            {
                // Only DEFN lines holding both NAME= and RT=; count as column definitions; all
                // other lines add no column.
                if (line.StartsWith("DEFN") && line.Contains("NAME=") && line.Contains("RT=;"))
                {
                    var nameMatch = Regex.Match(line, "NAME=([^,]+)");
                    // Matches an optional repeat count and a type letter with width after a colon,
                    // so ": 3F10.3" gives count 3 and format F10.3.
                    var formatMatch = Regex.Match(line, @":\s*(?<count>\d+)?([AIEFD]\d+(\.\d+)?)");
                    var nullMatch = Regex.Match(line, @"NULL=([^,\s]+)");

                    if (nameMatch.Success && formatMatch.Success)
                    {
                        // Array channels (e.g. 3F10.3) take one column per element: name[0], name[1], ...
                        int count = formatMatch.Groups["count"].Success ? int.Parse(formatMatch.Groups["count"].Value) : 1;
                        columnNames.Add(nameMatch.Groups[1].Value.Trim() + (count > 1 ? "[0]" : ""));

                        // Extract width from format string (e.g., A1, I6, F12.3 → 1, 6, 12)
                        var widthMatch = Regex.Match(formatMatch.Groups[1].Value, @"[AIEFD](\d+)");
                        if (widthMatch.Success)
                            columnWidths.Add(int.Parse(widthMatch.Groups[1].Value));
                        else
                            columnWidths.Add(0); // fallback when no width is found

                        if (nullMatch.Success)
                            nullValues.Add(nullMatch.Groups[1].Value.Trim());
                        else
                            nullValues.Add(null);

                        // Each extra element reuses the width and null marker just added, so
                        // 3F10.3 for X yields X[0], X[1] and X[2], each 10 characters wide.
                        for (int k = 1; k < count; k++)
                        {
                            columnNames.Add(nameMatch.Groups[1].Value.Trim() + "[" + k + "]");
                            columnWidths.Add(columnWidths[columnWidths.Count - 1]);
                            nullValues.Add(nullValues[nullValues.Count - 1]);
                        }
                    }
                }
            }

            // Write CSV header and rows
            using (StreamWriter writer = new StreamWriter(csvPath))
            {
                // The header always lists every column, even when a data line runs short and
                // yields fewer fields.
                writer.WriteLine(string.Join(",", columnNames));

                foreach (string line in File.ReadLines(datPath))
                {
                    List<string> fields = new List<string>();
                    int position = 0;

                    for (int i = 0; i < columnWidths.Count; i++)
                    {
                        // Clamping the length to the text left lets a short final field be read
                        // without running past the end of the line.
                        string raw = line.Substring(position, Math.Min(columnWidths[i], line.Length - position)).Trim();

                        // Replace null markers
                        if (nullValues[i] != null && raw == nullValues[i])
                        {
                            fields.Add("");
                        }
                        else
                        {
                            // Auto-format numbers
                            string formatted = raw;
                            // Numeric text is rewritten in invariant general form, so "  1.500"
                            // becomes 1.5; anything else keeps its trimmed text.
                            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                            {
                                formatted = number.ToString("G", CultureInfo.InvariantCulture); // auto general format
                            }

                            // Fields with commas or quotes are wrapped in quotes with inner quotes
                            // doubled, so they stay one CSV field.
                            if (formatted.Contains(",") || formatted.Contains("\""))
                                formatted = "\"" + formatted.Replace("\"", "\"\"") + "\"";

                            fields.Add(formatted);
                        }

                        position += columnWidths[i];
                        // Once the line is used up the loop stops, so the remaining columns get no
                        // field in that row.
                        if (position >= line.Length)
                            break;
                    }

                    writer.WriteLine(string.Join(",", fields));
                }
            }

            Console.WriteLine("✅ Converted: " + csvPath);
        }
    }
}
