/*
 * Describes the testing panel's contract: it binds to and unbinds from an editor passed as a plain
 * object, and exposes a title, filter placeholder, help text, link and commands. It offers
 * commands to change directory, reload, run, cancel, clear and open items, and an Eto tree
 * collection holding the items shown.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Aspects;

public interface IMainTesting : ITestingAspect
{
    void Bind(object rce);
    void UnBind();
    string Title { get; }
    string FilterPlaceHolderText { get; }
    string HelpMessage { get; }
    Uri HelpUri { get; }
    IEnumerable<ICommand> HelpCommands { get; }
    ICommand ChangeDirectoryCommand { get; }
    ICommand ReloadCommand { get; }
    ICommand RunOrCancelCommand { get; }
    ICommand RunCommand { get; }
    ICommand RunOneSelectedCommand { get; }
    ICommand RunManySelectedCommand { get; }
    ICommand CancelRunCommand { get; }
    ICommand ClearSearchCommand { get; }
    ICommand ClearResultsCommand { get; }
    ICommand ClearDirectoryCommand { get; }
    ICommand TestOpenItemCommand { get; }
    TreeGridItemCollection Tree { get; }
}
