/*
 * Provides a headered console tray base that shows the current execution context's name in the
 * header's right tray and shows a busy message in the header during refreshes. The ContextIdentity
 * setter keeps the label text and the property-change notification in step, and subclasses are
 * expected to call BeginRefresh and EndRefresh in pairs.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Eto.Forms;
using RhinoCodeEditor.UI;
using System;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseConsoleTray : HeaderedPanel
  {
    protected readonly CodeEditorLaunchOptions m_options;
    protected readonly ProgressMessage m_busyMsg = new ProgressMessage(Guid.NewGuid(), ProgressMessageKind.Busy);
    protected readonly ControlBoardLabel m_contextIdLabel = new ControlBoardLabel()
    {
      TextAlignment = TextAlignment.Right
    };
    protected ContextIdentity m_contextId = ContextIdentity.Empty;

    public BindableBinding<BaseConsoleTray, ContextIdentity> ContextIdentityBinding => new BindableBinding<BaseConsoleTray, ContextIdentity>(this, Binding.Property<ContextIdentity>("ContextIdentity"));

    public ContextIdentity ContextIdentity
    {
      get { return m_contextId; }
      protected set
      {
        // A null identity is stored as ContextIdentity.Empty, so m_contextId is never null after
        // this setter runs.
        var tt = value ?? ContextIdentity.Empty;
        if (m_contextId != tt)
        {
          m_contextId = tt;
          // Names that begin with the editor's own context name leave the label blank; with
          // EditorContextName "Editor", an identity named "Editor.1" shows nothing while "Worker"
          // shows "Worker".
          if (!string.IsNullOrWhiteSpace(m_options.EditorContextName) && m_contextId.Name.StartsWith(m_options.EditorContextName))
          {
            m_contextIdLabel.Text = string.Empty;
          }
          else
          {
            m_contextIdLabel.Text = m_contextId.Name;    
          }
          OnPropertyChanged(nameof(ContextIdentity));
        }
      }
    }

    public BaseConsoleTray(CodeEditorLaunchOptions options)
    {
      m_options = options;
      m_header.Height = Theme.HeaderHeight - Theme.SplitterGrabBarWidth / 2;
      m_header.BorderTop = m_header.BorderBottom = 0;

      m_contextIdLabel.ThemeBinding.Bind(this, c => c.Theme);
      m_header.RightTray.AddToTray(m_contextIdLabel, false);
    }

    public virtual void ClearView()
    {
    }

    protected virtual void BeginRefresh()
    {
      // The same message instance is pushed every time, so EndRefresh can pop it by its Id.
      m_header.Messages.Push(m_busyMsg);
    }

    protected virtual void EndRefresh()
    {
      m_header.Messages.Pop(m_busyMsg.Id);
    }
  }
}
