/*
 * Base for commands built around one language spec. The command is enabled once in the
 * constructor, and its scopes are None with empty update methods, so nothing later changes its
 * state or options.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Editor.Commands;

abstract class BaseCodeOfLangInitCommand : BaseCommand
{
    #region Properties

    public LanguageSpec LanguageSpec { get; }

    #endregion

    #region Constructors

    public BaseCodeOfLangInitCommand(LanguageSpec langSpec)
    {
        Enabled = true;
        LanguageSpec = langSpec;
    }

    #endregion

    #region Overrides

    // when created, none of these are relevant
    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.None;
    public override StateScope StateScope { get; protected set; } = StateScope.None;

    public override void UpdateOptions(RCE rce)
    { }

    public override void UpdateState(RCE rce)
    { }

    #endregion
}
