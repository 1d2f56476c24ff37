/*
 * Stacks the code tab strip above the code editors and keeps the two in step. State updates show
 * or clear a preview code in each, dropped items are routed to project opening or code opening,
 * and showing or resizing the panel refreshes both. Tabs and Editors are always called as a pair,
 * so the strip and the editors present the same preview.
 */
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Panels
{
    using UI;
    using Controls;
    using Splitters;
    using Extensions;
    using Panels.Codes;

    /// <summary>
    /// Represents the Codes panel that contains a tabs and code editors.
    /// </summary>
    sealed class CodesPanel : EditorPanel, IStatedControl
    {
        /// <summary>
        /// Kept for the drag handlers, which get no editor reference of their own.
        /// </summary>
        readonly RCE _rce;

        #region Constructors

        public CodesPanel(RCE rce)
        {
            _rce = rce;

            Padding = Theme.CommandPadding.Right(Theme.PanelPadding.Right);
            BackgroundColor = Theme.BackdropColor;

            Tabs = new CodeTabs(rce);
            Editors = new CodeEditors(rce);

            // Tabs sit in the first row and editors in the second; the negative vertical spacing
            // pulls the editors row 4 units up under the tab row.
            var layout = new TableLayout
            {
                Width = 200,
                Rows = { Tabs, Editors },
                Spacing = new Eto.Drawing.Size(0, -4)
            };

            Content = layout;
        }

        #endregion

        #region State

        /// <summary>
        /// Gets the code tabs.
        /// </summary>
        public CodeTabs Tabs { get; }

        /// <summary>
        /// Gets the code editors.
        /// </summary>
        public CodeEditors Editors { get; }

        StateScope IStatedControl.StateScope => StateScope.All;

        /// <summary>
        /// Previews are touched during editing or debugging only when PreviewChanged is set, so
        /// unrelated state updates leave the current preview in place; in any other state the
        /// preview is cleared on every update.
        /// </summary>
        void IStatedControl.UpdateState(RCE rce)
        {
            var state = rce.ActiveState;
            var cs = state.CurrentChange;

            switch (state.CurrentState)
            {
                case EditorState.DebuggingCode:
                case EditorState.EditingCode:
                    {
                        void setPreview()
                        {
                            if (cs.PreviewChanged)
                            {
                                // A preview code is shown only when the state has one and compact
                                // tabs are off; compact tabs suppress the preview even when one
                                // exists, and both children are then cleared.
                                if (state.HasPreview && !rce.ActiveOptions.CompactTabs)
                                {
                                    Tabs.Preview(rce, state.PreviewCode);
                                    Editors.Preview(rce, state.PreviewCode);
                                }
                                else
                                    clearPreview();
                            }
                        }

                        void clearPreview()
                        {
                            Tabs.Preview(rce, null);
                            Editors.Preview(rce, null);
                        }

                        setPreview();
                    }
                    break;

                default:
                    Tabs.Preview(rce, null);
                    Editors.Preview(rce, null);
                    break;
            }
        }

        #endregion

        #region Drag n Drop

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            // Drag enter and drop use the same project-URI test, so the feedback given on enter
            // matches the command that opens the item on drop.
            if (Commands.ProjectOpenCommand.IsProjectUri(e))
                Commands.ProjectOpenCommand.UpdateFromDragArgs(_rce, e);
            else
                Commands.CodeOpenTargetCodeCommand.UpdateFromDragArgs(_rce, e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);

            // Project URIs go to the project-open command and anything else to the code-open
            // command.
            if (Commands.ProjectOpenCommand.IsProjectUri(e))
                Commands.ProjectOpenCommand.OpenFromDragArgs(_rce, e);
            else
                Commands.CodeOpenTargetCodeCommand.OpenFromDragArgs(_rce, e);
        }

        #endregion

        /// <summary>
        /// Both children are refreshed after the base handler runs, so they lay out against the
        /// panel as shown.
        /// </summary>
        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            Tabs.Refresh();
            Editors.Refresh();
        }

        /// <summary>
        /// Both children are refreshed after every size change so the tabs and editors follow the
        /// new bounds.
        /// </summary>
        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            Tabs.Refresh();
            Editors.Refresh();
        }
    }
}
