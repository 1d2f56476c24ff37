using System;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// File contents. Flags can be combined. This essentially describes which optional content flags
  /// are dumped to a GH2 file.
  /// </summary>
  [Flags]
  public enum FileContents
  {
    /// <summary>
    /// Choose to not output any of these optional content blocks.
    /// </summary>
    None = 0,

    /// <summary>
    /// Include all <see cref="IDocumentObject"/> within the document.
    /// </summary>
    Objects = 1 << 0,

    /// <summary>
    /// Include all <see cref="IDocumentObject"/> that are presently <see cref="IDocumentObject.Selected"/>.
    /// </summary>
    SelectedObjects = 1 << 1,

    /// <summary>
    /// Include all <see cref="Undo.Record"/> that haven't yet been <see cref="Undo.UndoRecords.Clear"/>ed.
    /// </summary>
    Undo = 1 << 2,

    /// <summary>
    /// Include all <see cref="IRecord{T}"/>.
    /// </summary>
    Plugins = 1 << 3,

    /// <summary>
    /// Include the present scroll/zoom-level of the main <see cref="IDocumentCanvas"/>.
    /// </summary>
    Canvas = 1 << 4,

    /// <summary>
    /// Include the present spatial extents within <see cref="IDocumentViewport"/> (eg. preview or sketch viewports),
    /// as well as any current <see cref="IViewportLayout"/>.
    /// </summary>
    Viewport = 1 << 5,

    /// <summary>
    /// Include definitions of all <see cref="ICustomValues"/>.
    /// </summary>
    CustomValues = 1 << 6,

    /// <summary>
    /// Include definitions of all <see cref="IDocumentNamedViews"/>.
    /// </summary>
    NamedViews = 1 << 7,

    /// <summary>
    /// Include any <see cref="IDocumentProjection"/> settings.
    /// </summary>
    Projection = 1 << 8,

    /// <summary>
    /// Include <see cref="IDocumentAnimation"/> settings.
    /// </summary>
    Animations = 1 << 9,

    /// <summary>
    /// Minimal preset. These items should exist in almost any document.
    /// </summary>
    Minimal = Objects | Plugins,

    /// <summary>
    /// Small preset. 
    /// </summary>
    Small = Minimal | NamedViews | CustomValues | Animations,

    /// <summary>
    /// All. Every piece of optional content except <see cref="SelectedObjects"/> is included.
    /// </summary>
    All = Small | Undo | Canvas | Viewport | Projection
  }
}
