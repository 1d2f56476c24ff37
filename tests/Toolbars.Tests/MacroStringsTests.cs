/*
 * Writes one CSV row whose values hold backslashes, a quote and a line break. It checks the
 * escaped text and reads the row back to the same values.
 */
using System.IO;
using System.Text;
using Toolbars.Commands;

/// <summary>The CSV of TestExtractToolbarMacroStrings, read back by TestImportToolbarMacroStrings.</summary>
public class MacroStringsTests
{
  [Fact]
  public void ValuesWithBackslashesReadBackAsWritten()
  {
    var values = new[] { @"C:\new\readme.txt", "a\"b\r\nc", @"\\server\share", "end\\\n" };
    var stream = new MemoryStream();
    using (var writer = new CsvFileWriter(stream))
      writer.WriteRow(new CsvRow { values[0], values[1], values[2], values[3] });
    var line = Encoding.UTF8.GetString(stream.ToArray()).TrimEnd('\r', '\n');
    // A quote is doubled, CR LF becomes the text \r\n, and C:\new's backslashes are doubled, while
    // \\server\share stays as written.
    Assert.StartsWith("\"C:\\\\new\\\\readme.txt\",\"a\"\"b\\r\\nc\",\"\\\\server\\share\",", line);
    var row = new CsvRow();
    using (var reader = new CsvFileReader(new MemoryStream(stream.ToArray())))
      Assert.True(reader.ReadRow(row));
    Assert.Equal(values, row);
  }
}
