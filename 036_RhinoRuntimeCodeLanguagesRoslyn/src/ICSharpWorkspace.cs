/*
 * Declares a disposable C# workspace that swaps in new source text, builds compilations, and
 * manages metadata references by file path.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Rhino.Runtime.Code.Languages.Roslyn;

public interface ICSharpWorkspace : IDisposable
{
  AdhocWorkspace UpdateText(string code, out Document document);

  CSharpCompilation NewCompilation();

  void SetReferences(IEnumerable<string> paths);

  void AddReferences(IEnumerable<string> paths);

  void AddReference(string path);

  void RemoveReference(IEnumerable<string> paths);

  void RemoveReference(string path);
}
