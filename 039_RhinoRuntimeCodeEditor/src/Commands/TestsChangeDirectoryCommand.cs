/*
 * Changes the directory of the editor's test library. The current location is read from the Tests
 * model, and opening or closing happens there as well. After binding, the command follows the
 * Tests Status property. Execute failures are logged and pushed as error messages.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Command to change the tests directory.
/// </summary>
public abstract class TestsChangeDirectoryCommand<TEditor, TParent>
  : ChangeDirectoryCommand<TEditor, TParent>
  where TEditor : IMainEditor
{
  /// <summary>
  /// Starts enabled until the bound Status handler recomputes availability.
  /// </summary>
  protected TestsChangeDirectoryCommand()
  {
    CanExecute = true;
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Tests, "Status");
  }

  public override async Task Execute(TParent parent, CancellationToken token)
  {
    try
    {
      await base.Execute(parent, token);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error changing tests directory | {ex}");
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected override Task Open(IStorageSite site, Uri directoryUri)
  {
    return m_editor.Tests.Open(site, directoryUri);
  }

  protected override Task Close()
  {
    return m_editor.Tests.Close();
  }

  protected override bool TryGetCurrentSite(out IStorageSite? site, out Uri? uri)
  {
    site = null;
    uri = null;

    var tests = m_editor.Tests;
    if (tests.HasLibrary == false)
      return false;
    if (tests.Site == null)
      return false;

    site = tests.Site;
    uri = tests.Library.Base;

    return true;
  }

  protected virtual void OnModelChanged()
  {
    // Only None or Idle allow a change; any other status disables the command.
    CanExecute =
      m_editor.Tests.Status == TestingState.None ||
      m_editor.Tests.Status == TestingState.Idle;
  }
}
