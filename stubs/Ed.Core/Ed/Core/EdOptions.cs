// Stand-in for the Ed (Monaco) editor control's start options (Ed.Core): the language and text the
// editor opens with, and the settings given before its page has loaded.
namespace Ed.Core
{
  public class EdOptions
  {
    public EdOptions(string language, string code)
    {
      Language = language ?? string.Empty;
      Code = code ?? string.Empty;
    }

    public string Language { get; }
    public string Code { get; }
    public bool BreakpointSupport { get; private set; }
    public bool ReadOnly { get; private set; }
    public bool Dark { get; private set; }
    public bool InsertSpaces { get; private set; } = true;
    public int TabSize { get; private set; } = 4;
    public int? IndentSize { get; private set; }
    public string FontFamily { get; private set; }
    public float? FontSize { get; private set; }
    public string FontWeight { get; private set; }

    public void SetBreakpointSupport() => BreakpointSupport = true;
    public void SetReadOnly() => ReadOnly = true;
    public void SetDarkMode() => Dark = true;
    public void SetTabIndents() => InsertSpaces = false;
    public void SetTabSize(int size) => TabSize = size;
    public void SetIndentSize(int size) => IndentSize = size;

    public void SetFont(string family, float size, string weight = null)
    {
      FontFamily = family;
      FontSize = size;
      FontWeight = weight;
    }
  }
}
