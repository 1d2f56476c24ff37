/*
 * Extends the examples aspect with a search placeholder, a tip-dot setting, a card with message,
 * link and commands, a drag helper and an Eto tree of example items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorExamples
    : IExamplesAspect
  {
    #region Properties

    string SearchPlaceholder { get; }

    bool ShowPanelTipDots { get; set; }

    IEditorAspectCard Card { get; }

    string CardMessage { get; }

    System.Uri CardUri { get; }

    IEnumerable<Rhino.Runtime.Code.Editor.Commands.ICommand> CardCommands { get; }
    #endregion


    #region Methods

    /// <summary>
    /// This follows the try pattern: it returns whether an Eto DataObject for dragging the example
    /// item was produced and passes that object out through data.
    /// </summary>
    bool TryGetDrag(IExampleItem item, out DataObject data);

    #endregion


    #region Tree

    TreeGridItemCollection Tree { get; }

    #endregion
  }
}
