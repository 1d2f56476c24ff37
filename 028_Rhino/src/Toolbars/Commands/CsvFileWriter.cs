using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;


namespace Toolbars.Commands
{
  /// <summary>
  /// Row data class.
  /// </summary>
  public class CsvRow : List<string>
  {
    /// <summary>
    /// The whole line.
    /// </summary>
    public string LineText
    {
      get;
      set;
    }
  }

  public class CsvFileWriter : StreamWriter
  {
    public CsvFileWriter(Stream stream)
      : base(stream)
    {
    }

    public CsvFileWriter(string filename)
      : base(filename, false, Encoding.UTF8)
    {
    }

    public CsvFileWriter(string filename, bool append, Encoding encoding)
      : base(filename, append, encoding)
    {
    }

    /// <summary>
    /// Writes a single row to a CSV file.
    /// </summary>
    /// <param name="row">The row to be written</param>
    public void WriteRow(CsvRow row)
    {
      // Every value is quoted, and line breaks are escaped as literal \r and \n, so each row stays
      // on one physical line for ReadLine. For example, a"b followed by a newline is written as
      // "a""b\n". Backslashes right before an r, an n or a line break are doubled, so a value holding
      // a backslash followed by r or n (C:\new) reads back as it was.
      StringBuilder builder = new StringBuilder();
      bool firstColumn = true;
      foreach (string value in row)
      {
        // Add separator if this isn't the first value
        if (!firstColumn)
          builder.Append(',');
        // Enclose in quotes and double up any double quotes
        builder.AppendFormat("\"{0}\"", Regex.Replace(value.Replace("\"", "\"\""), @"\\+(?=[\r\nrn])", "$0$0").Replace("\r", "\\r").Replace("\n", "\\n"));
        firstColumn = false;
      }

      row.LineText = builder.ToString();
      WriteLine(row.LineText);
    }

  }

  public class CsvFileReader : StreamReader
  {
    public CsvFileReader(Stream stream)
      : base(stream)
    {
    }

    public CsvFileReader(string filename)
      : base(filename)
    {
    }

    /// <summary>
    /// Reads a row of data from a CSV file
    /// </summary>
    public bool ReadRow(CsvRow row)
    {
      // A null or empty line returns false and leaves the row's earlier values in place.
      row.LineText = ReadLine();
      if (string.IsNullOrEmpty(row.LineText))
        return false;

      int pos = 0;
      int rows = 0;

      while (pos < row.LineText.Length)
      {
        string value;
        if (row.LineText[pos] == '"')
        {
          pos++;
          int start = pos;
          while (pos < row.LineText.Length)
          {
            if (row.LineText[pos] == '"')
            {
              pos++;
              // A doubled quote is an escaped quote and scanning goes on; a single quote closes
              // the field, and pos steps back onto it.
              if (pos >= row.LineText.Length || row.LineText[pos] != '"')
              {
                pos--;
                break;
              }
            }
            pos++;
          }
          value = row.LineText.Substring(start, pos - start);
          // This reverses the writer's escaping: before an r or n, an even run of backslashes is
          // halved, and an odd run is halved with its last backslash and the letter becoming a line break.
          value = Regex.Replace(value.Replace("\"\"", "\""), @"(\\+)([rn])",
            m => new string('\\', m.Groups[1].Length / 2) + (m.Groups[1].Length % 2 == 0 ? m.Groups[2].Value : m.Groups[2].Value == "r" ? "\r" : "\n"));
        }
        else
        {
          int start = pos;
          while (pos < row.LineText.Length && row.LineText[pos] != ',')
            pos++;
          value = row.LineText.Substring(start, pos - start);
        }

        // The row object is reused between calls, so existing slots are overwritten and extra old
        // values are trimmed below.
        if (rows < row.Count)
          row[rows] = value;
        else
          row.Add(value);
        rows++;
        // Skips anything after the closing quote up to the next comma, then steps past the comma.
        while (pos < row.LineText.Length && row.LineText[pos] != ',')
          pos++;
        if (pos < row.LineText.Length)
          pos++;
      }
      while (row.Count > rows)
        row.RemoveAt(rows);

      // A trailing comma adds no empty last field, because the loop stops at the end of the line.
      return (row.Count > 0);
    }
  }
}
