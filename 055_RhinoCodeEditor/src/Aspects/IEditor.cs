/*
 * Extends the runtime editor contract with the aspects this editor exposes: tip card, codes,
 * commands, languages, options, actions, menu bar and prompts. It also has aspects for the search,
 * templates, examples and help browser trays and for every console tray. ShowBrowser and
 * ShowConsole switch the two panes, while CurrentBrowser and CurrentConsole choose the visible
 * tray through the enums in Enums.cs. It also carries key handling, search-box focus, the host and
 * editor windows, the theme registry and the active theme.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Serialization;


namespace RhinoCodeEditor.Aspects
{
    public interface IEditor : Rhino.Runtime.Code.Editor.IEditor
    {
        IEditorTipCard TipCard { get; }

        IEditorCodes Codes { get; }

        IEditorCommands Commands { get; }

        IEditorLanguages Languages { get; }

        IEditorOptions Options { get; }

        IEditorActions Actions { get; }


        IEditorMenuBar MenuBar { get; }


        IEditorPrompts Prompts { get; }
        IEditorSearch Search { get; }
        IEditorTemplates Templates { get; }
        IEditorExamples Examples { get; }
        IEditorHelp Help { get; }

        IEditorTerminal Terminal { get; }
        IEditorProblems Problems { get; }
        IEditorBreakpoints Breakpoints { get; }
        IEditorVariables Variables { get; }
        IEditorWatch Watch { get; }
        IEditorCallStack CallStack { get; }
        IEditorHelpCard HelpCard { get; }


        bool ShowBrowser { get; set; }

        bool ShowConsole { get; set; }

        bool ShowAlternateRun { get; set; }

        BrowserTray CurrentBrowser { get; set; }

        ConsoleTray CurrentConsole { get; set; }


        void FocusSearchBox();

        void KeysPressed(Keys keys, out bool handled);



        Eto.Forms.Window HostWindow { get; set; }
        Eto.Forms.Window Window { get; set; }
        ThemeService<RhinoCodeEditor.UI.Theme> ThemeRegistry { get; set; }
        RhinoCodeEditor.UI.Theme Theme { get; set; }
    }
}
