/*
 * Base panel for console trays. It sets the header title, trims the header height by half the
 * splitter grab bar width, and removes the header's top and bottom borders. It also owns a
 * right-aligned context marker label bound to the tray's theme. BeginRefresh and EndRefresh push
 * and pop one busy message on the header's message stack, found by an id made once per tray.
 * ContextMarker turns a run context into label text.
 */
using System;
using Eto.Drawing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using LH=Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

internal abstract class BaseConsoleTray : HeaderedPanel, IStyledControl
{
    protected readonly ContextMarker m_ctxMarker;
    
    /// <summary>
    /// EndRefresh pops by this message's id, so a push and its pop refer to the same entry.
    /// </summary>
    protected readonly ProgressMessage m_busyMsg = new(Guid.NewGuid(), ProgressMessageKind.THREAD);
    protected Color m_progressColor = Colors.Black;

    public BaseConsoleTray(string header, CodeEditorLaunchOptions options)
    {
        Title = header;

        m_header.Height = Theme.HeaderHeight - Theme.SplitterGrabBarWidth / 2;
        m_header.BorderTop = 0;
        m_header.BorderBottom = 0;

        m_ctxMarker = new ContextMarker(options);
        m_ctxMarker.ThemeBinding.Bind(this, c => c.Theme);
    }

    #region Style Configuration

    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public virtual void UpdateStyle(RCE rce)
    {
        UpdateTheme();
    }

    #endregion

    public abstract void ClearView();
    
    protected virtual void BeginRefresh()
    {
        m_header.Messages.Push(m_busyMsg);
    }
    
    protected virtual void EndRefresh()
    {
        m_header.Messages.Pop(m_busyMsg.Id);
    }

    public class ContextMarker : ControlBoardLabel
    {
        private readonly CodeEditorLaunchOptions _options;

        public ContextMarker(CodeEditorLaunchOptions options)
        {
            _options = options;
            TextAlignment = Eto.Forms.TextAlignment.Right;
        }
        
        public void SetAll() => Text = LH.LocalizeString("All Runs", 49);
        public void SetNone() => Text = LH.LocalizeString("No Runs", 57);
        public void SetClear() => Text = string.Empty;

        public void SelectContext(ContextIdentity contextId)
        {
            // Contexts whose name begins with the editor's own context name show a blank label; an
            // empty or whitespace option turns this check off, so every name is shown.
            if (!string.IsNullOrWhiteSpace(_options.EditorContextName) && contextId.Name.StartsWith(_options.EditorContextName))
            {
                SetClear();
                return;
            }
            
            Text = contextId.Name;
        }

        public void ShowFirstRun(IDebugControls controls) => ShowSpecificRun(controls, 1);

        /// <summary>
        /// ShowFirstRun uses id 1 and this uses the run count as the id; a count of zero falls
        /// through to No Runs.
        /// </summary>
        public void ShowPausedRun(IDebugControls controls) => ShowSpecificRun(controls, controls.Results.GetRunCount());

        public void ShowSpecificRun(IDebugControls controls, int runId)
        {
            // Zero or negative ids show No Runs without querying the results.
            if (runId > 0)
            {
                SelectContext(controls.Results.GetLastContext(runId));
            }
            else
            {
                SetNone();
            }
        }
    }
}
