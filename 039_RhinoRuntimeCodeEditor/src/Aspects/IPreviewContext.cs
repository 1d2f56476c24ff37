using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>Provides the preview context interface.</summary>
  /// <inheritdoc/>
  public interface IPreviewContext : IEditContext, IDisposable
  {
    /// <summary>Sets editor options for the context.</summary>
    /// <param name="options">Editor options.</param>
    Task SetOptions(EditorOptions options);
    /// <summary>Preview the code in the context.</summary>
    /// <param name="code">Code to preview.</param>
    Task Preview(ICode code);
    /// <summary>Goto the position in the context.</summary>
    /// <param name="position">Text position.</param>
    Task Goto(TextPosition position);
    /// <summary>Returns the position in the context.</summary>
    /// <returns>Returns the text position if available; null otherwise.</returns>
    Task<TextPosition?> GetPosition();
    /// <summary>Returns the selected text in the context.</summary>
    /// <returns>Returns the selected text if there is one; null otherwise.</returns>
    Task<string?> GetSelected();
    /// <summary>Cuts the selected text in the context.</summary>
    /// <returns>Returns the selected text if there is one; null otherwise.</returns>
    Task<string?> CutSelected();
    /// <summary>Replaces the selected text in the context with the supplied text.</summary>
    /// <param name="text">Text to replace the selection with.</param>
    Task ReplaceSelected(string text);
    /// <summary>Selects all the text in the context.</summary>
    Task SelectAll();
    /// <summary>Find text in the context based on the search criteria.</summary>
    /// <param name="criteria">Find criteria.</param>
    Task Find(TextSearchCriteria criteria);
    /// <summary>Goto the find position in the context.</summary>
    /// <param name="position">Text position.</param>
    Task GotoFind(TextPosition position);
    /// <summary>Clear the find in the context.</summary>
    Task ClearFind();
    /// <summary>Fold all foldable areas in the context.</summary>
    Task FoldAll();
    /// <summary>Unfold all foldable areas in the context.</summary>
    Task UnfoldAll();
    /// <summary>Fold all foldable areas at the specified level in the context.</summary>
    /// <param name="level">Fold level.</param>
    Task FoldLevel(int level);
    /// <summary>Unfold all foldable areas at the specified level in the context.</summary>
    /// <param name="level">Unfold level.</param>
    Task UnfoldLevel(int level);
    /// <summary>Fold all foldable regions in the context.</summary>
    Task FoldRegions();
    /// <summary>Unfold all foldable regions in the context.</summary>
    Task UnfoldRegions();
    /// <summary>Clear the context of all text.</summary>
    Task Clear();
  }
}
