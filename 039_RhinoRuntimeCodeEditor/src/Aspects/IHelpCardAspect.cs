using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a tabbed pane that shows details for an <see cref="IHelpEntry"/>. This may be unloaded
/// and resumed between uses, so implementations should be faster and lighter than a standard <see cref="IAspect"/>.
/// </summary>
public interface IHelpCardAspect : IAspectWithPrefs
{
    /// <summary>
    /// Gets the <see cref="IAspect"/> title.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets or sets the <see cref="EditorLibraryCard"/> to display. Can be <c>null</c>. Setting this property should
    /// raise all <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/> events to update the UI.
    /// </summary>
    EditorLibraryCard Card { get; set; }

    /// <summary>
    /// Gets whether a <see cref="Card"/> instance is available.
    /// </summary>
    bool HasCard { get; }

    /// <summary>
    /// Gets a general-purpose slot for the desired disaply onto. This may be used in Terminal panes or any
    /// other callsite where there are no codes and no cards currently loaded.
    /// </summary>
    string Text { get; }
}
