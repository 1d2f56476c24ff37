// Stand-in for the host SDK: Rhino.PlugIns.FileTypeList, the file types an import or export plug-in offers.
using System.Collections.Generic;

namespace Rhino.PlugIns
{
  public class FileTypeList
  {
    readonly List<(string Description, string[] Extensions, bool ShowOptionsButton)> m_types = new List<(string, string[], bool)>();

    public FileTypeList() { }

    public int AddFileType(string description, string extension) => AddFileType(description, new[] { extension }, false);
    public int AddFileType(string description, string extension, bool showOptionsButtonInFileDialog) => AddFileType(description, new[] { extension }, showOptionsButtonInFileDialog);
    public int AddFileType(string description, string extension1, string extension2, bool showOptionsButtonInFileDialog) => AddFileType(description, new[] { extension1, extension2 }, showOptionsButtonInFileDialog);
    public int AddFileType(string description, IEnumerable<string> extensions) => AddFileType(description, extensions, false);

    public int AddFileType(string description, IEnumerable<string> extensions, bool showOptionsButtonInFileDialog)
    {
      m_types.Add((description, new List<string>(extensions).ToArray(), showOptionsButtonInFileDialog));
      return m_types.Count - 1;
    }

    /// <summary>Hook for the host example: the number of file types added.</summary>
    public int Count => m_types.Count;

    internal string[] Descriptions => m_types.ConvertAll(t => t.Description).ToArray();
    internal string[] AllExtensions => m_types.ConvertAll(t => string.Join(";", t.Extensions)).ToArray();

    /// <summary>Hook for the host example: the extensions of the file type at index.</summary>
    public string[] GetExtensions(int index) => m_types[index].Extensions;
  }
}
