using RhinoCodeEditor.Aspects;

using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodePlatform.GH.Properties;

namespace RhinoCodePlatform.GH.Context
{
  /// <summary>
  /// Subclass of interface commands object
  /// for interaction components context
  /// </summary>
  public class GHCommandsVM : MiniCommandsVM
  {
    // Constructor
    public GHCommandsVM(IMiniEditor editor) : base(editor) { }

    /// <inheritdoc/>
    public override ICommand CodeSaveCommand => GetInstance<GHSaveCommand>();

    /// <inheritdoc/>
    public override ICommand CodeRunDebugContinueCommand => GetInstance<GHRunDebugContinueCommand>();

    /// <inheritdoc/>
    public override ICommand CodeRunAlternateCommand => GetInstance<GHExecAltCommand>();

    /// <inheritdoc/>
    public override ICommand CodeRunCommand => GetInstance<GHRunCommand>();

    /// <inheritdoc/>
    public override ICommand CodeDebugCommand => GetInstance<GHDebugCommand>();

    /// <inheritdoc/>
    public override ICommand OpenEditorOptionsCommand => GetInstance<GHOptionsCommand>();

    /// <inheritdoc/>
    public override ICommand CodeRevealCommand => null;
  }
}
