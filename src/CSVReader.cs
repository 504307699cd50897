/*
 * Parses the whole text into lines of cell strings first, then maps them onto new T objects by
 * header name, so quoting and line breaks are settled before any reflection runs. Parse and
 * EndLine share one growing cell and one growing line, and a line is kept only if it held a
 * character, comma or quote.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;

/// <summary>
/// Reads RFC 4180 CSV text into objects: line 0 is the header, and each column fills the public
/// string field or property of the same name; unknown columns are ignored.
/// </summary>
public static class CSVReader
{
    /// <summary>
    /// Rows are read from startRow on: with startRow 1 the header is skipped, while with 0 the
    /// header becomes a row as well. An empty or null text gives an empty list.
    /// </summary>
    public static void LoadCSVTable<T>(string csv, out List<T> rows, int startRow) where T : new()
    {
        List<List<string>> lines = Parse(csv);
        rows = new List<T>();
        if (lines.Count == 0)
        {
            return;
        }

        List<string> header = lines[0];
        // Columns are looked up once, not per row; a column with neither a public field nor a
        // property stays null in both arrays and is skipped. If two columns share a name, the
        // later one wins on each row.
        var fields = new FieldInfo[header.Count];
        var props = new PropertyInfo[header.Count];
        for (int c = 0; c < header.Count; c++)
        {
            string name = header[c].Trim();
            fields[c] = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (fields[c] == null)
            {
                props[c] = typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            }
        }

        for (int r = startRow; r < lines.Count; r++)
        {
            T row = new T();
            // Setting values through the boxed object lets value-type rows receive them; the box
            // is unboxed when it is added.
            object boxed = row;
            // Only header columns are read, so extra cells on a row are dropped.
            for (int c = 0; c < header.Count; c++)
            {
                // Missing cells become "".
                string value = c < lines[r].Count ? lines[r][c] : "";
                if (fields[c] != null)
                {
                    fields[c].SetValue(boxed, value);
                }
                else if (props[c] != null && props[c].CanWrite)
                {
                    props[c].SetValue(boxed, value);
                }
            }
            rows.Add((T)boxed);
        }
    }

    // Splits the text into lines of cells; quoted cells may hold commas, "" and line breaks.
    private static List<List<string>> Parse(string csv)
    {
        var lines = new List<List<string>>();
        var line = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        bool lineEmpty = true;
        csv = csv ?? "";
        if (csv.Length > 0 && csv[0] == '\uFEFF')
        {
            csv = csv.Substring(1);
        }

        // Example: a,"b,""c"" d" gives the cells a and b,"c" d. A quote anywhere outside quotes
        // starts quoting, even in the middle of a cell.
        for (int i = 0; i < csv.Length; i++)
        {
            char ch = csv[i];
            if (quoted)
            {
                if (ch == '"' && i + 1 < csv.Length && csv[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (ch == '"')
                {
                    quoted = false;
                }
                else if (ch != '\r' || i + 1 >= csv.Length || csv[i + 1] != '\n')
                {
                    // A \r\n inside quotes is kept as \n, so keys match whatever the file's line ends.
                    cell.Append(ch);
                }
            }
            else if (ch == '"')
            {
                quoted = true;
                lineEmpty = false;
            }
            else if (ch == ',')
            {
                line.Add(cell.ToString());
                cell.Clear();
                lineEmpty = false;
            }
            else if (ch == '\r' || ch == '\n')
            {
                // A \r\n pair counts as one break, so it ends one line rather than one line plus
                // an empty one.
                if (ch == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n')
                {
                    i++;
                }
                EndLine(lines, ref line, cell, ref lineEmpty);
            }
            else
            {
                cell.Append(ch);
                lineEmpty = false;
            }
        }
        // Flushes the last line when the text has no final break; after a trailing break the line
        // is empty and nothing is added.
        EndLine(lines, ref line, cell, ref lineEmpty);
        return lines;
    }

    private static void EndLine(List<List<string>> lines, ref List<string> line, StringBuilder cell, ref bool lineEmpty)
    {
        // Empty lines are skipped.
        if (!lineEmpty)
        {
            line.Add(cell.ToString());
            lines.Add(line);
        }
        line = new List<string>();
        cell.Clear();
        lineEmpty = true;
    }
}
