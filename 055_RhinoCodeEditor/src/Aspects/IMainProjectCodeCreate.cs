using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Localization = Rhino.UI.Localization;
using MessageKind = Rhino.Runtime.Code.Editor.Models.MessageKind;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Defines an editor for creating a new project code aspect.
/// </summary>
public interface IMainProjectCodeCreate : IProjectCodeCreateAspect
{
    /// <summary>
    /// Gets tip cards.
    /// </summary>
    IEditorTipCard Card { get; }
    
    /// <summary>
    /// Gets the label for the name prefix.
    /// </summary>
    string LabelNameText { get; }
    
    /// <summary>
    /// Gets the create button text.
    /// </summary>
    string ButtonText { get; }

    /// <summary>
    /// Gets or sets whether tips for the panels also show tips.
    /// </summary>
    bool ShowPanelTipDots { get; set; }
}

/// <summary>
/// Project data for editing a new or existing command.
/// </summary>
public abstract class ProjectCodeCreateVM : ProjectCodeCreateAspect, IMainProjectCodeCreate
{
    #region Static Properties
    
    /// <summary>
    /// Shared by all instances and passed to the base as the tip for the command name.
    /// </summary>
    protected static readonly MessageTipVM s_tip = new(MessageKind.Information,
        Localization.LocalizeString("Command Name", 399),
        Localization.LocalizeString("Must be a valid Rhino command name.", 400));
    
    #endregion
    
    #region Instance Properties

    /// <summary>
    /// Tips are shown by default.
    /// </summary>
    protected bool m_showTips = true;

    /// <inheritdoc/>
    public bool ShowPanelTipDots
    {
        get => m_showTips;
        set
        {
            // Only an actual change raises PropertyChanged, which avoids redundant binding
            // updates.
            if (m_showTips != value)
            {
                m_showTips = value;
                OnPropertyChanged();
            }
        }
    }
    
    /// <inheritdoc />
    public IEditorTipCard Card { get; protected set; } = new TipCardVM();
    
    #endregion
    
    #region Constructors
    
    /// <summary>
    /// The static tip is always passed to the base, so every instance shows the same tip.
    /// </summary>
    public ProjectCodeCreateVM(LanguageIdentity id, IProject project) : base(s_tip, id, project)
    {
    }
    
    /// <inheritdoc />
    public abstract string LabelNameText { get; protected set; }

    /// <inheritdoc />
    public abstract string ButtonText { get; protected set; }
    
    #endregion
}

/// <summary>
/// Defines an editor for an existing project code aspect.
/// </summary>
public interface IMainProjectCodeEdit : IProjectCodeEditAspect
{
    /// <summary>
    /// Gets tip cards.
    /// </summary>
    IEditorTipCard Card { get; }

    /// <summary>
    /// Gets the label for the name prefix.
    /// </summary>
    string LabelNameText { get; }
    
    /// <summary>
    /// Gets the button text.
    /// </summary>
    string ButtonText { get; }

    /// <summary>
    /// Gets or sets whether tips for the panels also show tips.
    /// </summary>
    bool ShowPanelTipDots { get; set; }
}

/// <summary>
/// Project data for editing a new or existing command.
/// </summary>
public abstract class ProjectCodeEditVM : ProjectCodeEditAspect, IMainProjectCodeEdit
{
    #region Static Properties

    /// <summary>
    /// Uses its own localization ids (397, 398), separate from the create view model's 399 and 400.
    /// </summary>
    protected static readonly MessageTipVM s_tip = new(MessageKind.Information,
        Localization.LocalizeString("Command Name", 397),
        Localization.LocalizeString("Must be a valid Rhino command name.", 398));
    
    #endregion
    
    #region Instance Properties
    
    protected bool m_showTips = true;

    /// <inheritdoc/>
    public bool ShowPanelTipDots
    {
        get => m_showTips;
        set
        {
            // Raises PropertyChanged only when the value actually changes.
            if (m_showTips != value)
            {
                m_showTips = value;
                OnPropertyChanged();
            }
        }
    }

    /// <inheritdoc />
    public IEditorTipCard Card { get; protected set; } = new TipCardVM();
    
    #endregion
    
    #region Constructors
    
    public ProjectCodeEditVM(ProjectCode code) : base(s_tip, code)
    {
    }
    
    /// <inheritdoc />
    public abstract string LabelNameText { get; protected set; }

    /// <inheritdoc />
    public abstract string ButtonText { get; protected set; }
    
    #endregion
}
