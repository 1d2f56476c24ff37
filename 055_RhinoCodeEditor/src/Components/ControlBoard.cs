using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.Linq;
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Provides the base definition for application-wide displays.
    /// </summary>
    public class ControlBoard : BaseDrawable, IPicture, ICanvasBoard
    {
        /// <summary>
        /// Provides the base definition for a <see cref="ControlBoard"/> canvas.
        /// </summary>
        public interface ICanvas : RhinoCodeEditor.UI.ICanvas, INotifyPropertyChanged
        {
            /// <summary>
            /// Gets a value corresponding to the case in which the specified tray should be displayed.
            /// </summary>
            /// <param name="side"></param>
            ControlBoardTrayStyle GetTrayStyle(ControlBoardTraySide side);
        }

        /// <summary>
        /// Provides the root <see cref="ControlBoard"/> canvas base class.
        /// </summary>
        protected class BG : ControlBoardCanvas
        {
            public BG(Color backgroundColor, Color borderColor)
            {
                m_color = backgroundColor;
                m_borderColor = borderColor;
            }
        }

        protected readonly TableCell m_cellL;
        protected readonly Panel m_containerL = new Panel();
        protected readonly List<ControlBoardTray> m_traysL = new List<ControlBoardTray>();

        protected readonly TableCell m_cellR;
        protected readonly Panel m_containerR = new Panel();
        protected readonly List<ControlBoardTray> m_traysR = new List<ControlBoardTray>();

        protected readonly TableCell m_cellC = new TableCell { ScaleWidth = true };

        protected readonly TableLayout m_contents;
        protected MessageStack m_messages;
        protected Color m_border = Colors.Black;
        protected ICanvas m_canvas;
        protected int m_topThickness = 0;
        protected bool m_disposed = false;

        /// <inheritdoc/>
        public virtual bool HasFrames => m_disposed ? false : m_canvas?.HasFrames ?? false;
        /// <inheritdoc/>
        public virtual void NextFrame()
        {
            if (m_disposed)
                return;
            Invalidate();
        }
        /// <inheritdoc/>
        public Window GetParent() => FindParent<Window>();

        /// <summary>
        /// <inheritdoc cref="Models.MessageStack"/>
        /// </summary>
        public BindableBinding<ControlBoard, MessageStack> MessagesBinding => new BindableBinding<ControlBoard, MessageStack>(this, Binding.Property<MessageStack>(nameof(Messages)));
        /// <summary>
        /// <inheritdoc cref="Models.MessageStack"/>
        /// </summary>
        public MessageStack Messages
        {
            get => m_messages;
            set
            {
                // Assigning the same stack again is ignored. Otherwise the handler would be
                // detached and attached again and the canvas rebuilt for no reason.
                if (ReferenceEquals(m_messages, value))
                    return;
                // The old stack is unhooked before the new one is hooked, so a stack that has been
                // replaced can no longer repaint this control. A null value on either side is
                // allowed.
                EndMessages(m_messages);
                m_messages = value;
                BeginMessages(m_messages);
                OnMessagesChanged();
                OnPropertyChanged(nameof(Messages));
            }
        }

        protected void OnMessageStackChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Collection changes may be raised on any thread, so the update is marshalled to the
            // UI thread before canvases or trays are touched.
            Application.Instance.Invoke(() => OnMessagesChanged());
        }

        protected virtual void OnMessagesChanged()
        {
            // Every message canvas needs the theme for its colour and font, so nothing is shown
            // until a theme is set. OnThemeChanged calls this method again, so messages added
            // before a theme exists still appear once one arrives.
            if (Theme is null)
                return;
            // Only the top of the stack is shown. An empty or null stack falls back to the plain
            // background canvas.
            if (m_messages?.TryPeek(out Message message) ?? false)
            {
                switch (message)
                {
                    case ProgressMessage progress:
                        {
                            ShowCanvas(CreateMessageCanvas(progress));
                            // Only Busy progress pumps the message loop. Each RunIteration lets
                            // pending paints run so the animation can advance before control
                            // returns. The loop count of 5 is fixed.
                            if (progress.ProgressKind == ProgressMessageKind.Refreshing)
                            {
                                // Progress animations are displayed by iterating possibly multiple times if needed
                                for (int i = 5; i > 0; i--)
                                    Application.Instance.RunIteration();
                            }
                        }
                        break;
                    case CodeErrorMessage error:
                        ShowCanvas(CreateMessageCanvas(error));
                        break;
                    case CodeRunMessage run:
                        ShowCanvas(CreateMessageCanvas(run));
                        break;
                    default:
                        ShowCanvas(CreateMessageCanvas(message));
                        break;
                }
            }
            else
            {
                ClearCanvas();
            }
        }

        protected virtual ControlBoardCanvas CreateMessageCanvas(CodeRunMessage message)
        {
            var color = Theme.GetMessageColor(message.RunKind);
            return CreateMessageCanvas(color, message.Text);
        }
        protected virtual ControlBoardCanvas CreateMessageCanvas(CodeErrorMessage message)
        {
            var color = Theme.GetMessageColor(message.Kind);
            return CreateMessageCanvas(color, message.Text);
        }
        protected virtual ControlBoardCanvas CreateMessageCanvas(ProgressMessage message)
        {
            var color = Theme.GetMessageColor(message.ProgressKind);
            return CreateProgressMessageCanvas(color, message.Text);
        }
        protected virtual ControlBoardCanvas CreateMessageCanvas(Rhino.Runtime.Code.Editor.Models.Message message)
        {
            var color = Theme.GetMessageColor(message.Kind);
            return CreateMessageCanvas(color, message.Text);
        }
        protected ControlBoardBusyProgress CreateProgressMessageCanvas(Color color, string text)
        {
            return new ControlBoardBusyProgress(color, text, ProgressBarLocation, ProgressBarHeight, 128, 6, 4)
            {
                Theme = Theme
            };
        }
        protected ControlBoardCanvas CreateMessageCanvas(Color color, string text)
        {
            return new ControlBoardMessage(color, text, MessageBarLocation, MessageBarHeight)
            {
                Theme = Theme
            };
        }

        /// <inheritdoc/>
        public new Color BackgroundColor
        {
            get => base.BackgroundColor;
            set
            {
                base.BackgroundColor = value;
                // The background canvas copies its colours when it is created, so it has to be
                // rebuilt to show the new colour. Message canvases keep their own colours and are
                // left as they are.
                if (m_canvas is BG)
                    SetCanvasBG();
            }
        }
        /// <inheritdoc cref="Color"/>
        public Color BorderColor
        {
            get => m_border;
            set
            {
                m_border = value;
                if (m_canvas is BG)
                    SetCanvasBG();
            }
        }

        /// <summary>
        /// <inheritdoc cref="Padding.Top"/>
        /// </summary>
        public int PaddingTop
        {
            get => m_contents.Padding.Top;
            set
            {
                var padding = m_contents.Padding;
                m_contents.Padding = new Padding(padding.Left, value, padding.Right, padding.Bottom);
            }
        }

        /// <summary>
        /// <inheritdoc cref="Padding.Bottom"/>
        /// </summary>
        public int PaddingBottom
        {
            get => m_contents.Padding.Bottom;
            set
            {
                var padding = m_contents.Padding;
                m_contents.Padding = new Padding(padding.Left, padding.Top, padding.Right, value);
            }
        }

        /// <summary>
        /// Gets or sets the value that indicates that the mouse pointer will display as a pointer cursor by default.
        /// </summary>
        public bool DisplayPointerCursor { get; set; } = true;
        /// <summary>
        /// Gets or sets the value that indicates where the <see cref="ControlBoardProgressBar"/> location.
        /// </summary>
        public ControlBoardLocation ProgressBarLocation { get; set; } = ControlBoardLocation.Bottom;
        /// <summary>
        /// Gets or sets the value that represents the height (in pixels) of the <see cref="ControlBoardProgressBar"/>.
        /// </summary>
        public int ProgressBarHeight { get; set; } = -1;
        /// <summary>
        /// Gets or sets the value that indicates where the <see cref="ControlBoardMessage"/> location.
        /// </summary>
        public ControlBoardLocation MessageBarLocation { get; set; } = ControlBoardLocation.Bottom;
        /// <summary>
        /// Gets or sets the value that represents the height (in pixels) of the <see cref="ControlBoardMessage"/>.
        /// </summary>
        public int MessageBarHeight { get; set; } = -1;

        /// <summary>
        /// Gets or sets the value that represents the thickness (in pixels) of the top border of the control.
        /// </summary>
        public int BorderTop { get; set; }
        /// <summary>
        /// Gets or sets the value that represents the thickness (in pixels) of the bottom border of the control.
        /// </summary>
        public int BorderBottom { get; set; }
        /// <summary>
        /// Gets or sets the value that represents the thickness (in pixels) of the left border of the control.
        /// </summary>
        public int BorderLeft { get; set; }
        /// <summary>
        /// Gets or sets the value that represents the thickness (in pixels) of the right border of the control.
        /// </summary>
        public int BorderRight { get; set; }

        /// <inheritdoc cref="ControlBoardTray"/>
        public int LeftTrayIndex { get; private set; }
        /// <inheritdoc cref="ControlBoardTray"/>
        public int RightTrayIndex { get; private set; }
        /// <inheritdoc cref="ControlBoardTray"/>
        public ControlBoardTray LeftTray { get; }
        /// <inheritdoc cref="ControlBoardTray"/>
        public ControlBoardTray RightTray { get; }
        /// <inheritdoc cref="ControlBoardTray"/>
        public int LeftTraysSpacing
        {
            get => LeftTray?.Spacing ?? 0;
            // Spacing is applied to every tray currently in the list. Trays created later copy the
            // spacing read from LeftTray, which is tray 0.
            set => m_traysL.ForEach((t) => t.Spacing = value);
        }
        /// <inheritdoc cref="ControlBoardTray"/>
        public int LeftTraysPadding
        {
            get => m_containerL.Padding.Left;
            // Assigning this replaces the whole padding, so only the left edge is kept and the
            // other edges are set to 0. The same value is used as the right text inset of the
            // message canvas in OnPaint.
            set => m_containerL.Padding = new Padding(value, 0, 0, 0);
        }
        /// <inheritdoc cref="ControlBoardTray"/>
        public int RightTraysSpacing
        {
            get => RightTray?.Spacing ?? 0;
            set => m_traysR.ForEach((t) => t.Spacing = value);
        }
        /// <inheritdoc cref="ControlBoardTray"/>
        public int RightTraysPadding
        {
            get => m_containerR.Padding.Right;
            // Only the right edge is kept. This value also becomes the right padding passed to
            // canvases, where ControlBoardMessage uses it to inset the text.
            set => m_containerR.Padding = new Padding(0, 0, value, 0);
        }
        /// <inheritdoc cref="ControlBoardTray"/>
        public bool LeftTrayScaleWidth
        {
            get => m_cellL.ScaleWidth;
            set
            {
                // Exactly one of the three cells scales its width at a time. Setting one side to
                // true takes the scaling from the others.
                if (value)
                {
                    m_cellL.ScaleWidth = true;
                    m_cellC.ScaleWidth = false;
                    m_cellR.ScaleWidth = false;
                    return;
                }
                // Clearing the left flag while the right side already scales does nothing, so the
                // centre cell regains the scaling only when neither side has it.
                if (RightTrayScaleWidth)
                    return;
                m_cellL.ScaleWidth = false;
                m_cellC.ScaleWidth = true;
                m_cellR.ScaleWidth = false;
            }
        }
        /// <inheritdoc cref="ControlBoardTray"/>
        public bool RightTrayScaleWidth
        {
            get => m_cellR.ScaleWidth;
            set
            {
                if (value)
                {
                    m_cellL.ScaleWidth = false;
                    m_cellC.ScaleWidth = false;
                    m_cellR.ScaleWidth = true;
                    return;
                }
                // This mirrors LeftTrayScaleWidth: clearing the right flag gives the scaling back
                // to the centre only when the left side is not scaling.
                if (LeftTrayScaleWidth)
                    return;
                m_cellL.ScaleWidth = false;
                m_cellC.ScaleWidth = true;
                m_cellR.ScaleWidth = false;
            }
        }

        /// <summary>
        /// Occurs when the <see cref="ControlBoard"/> is clicked.
        /// </summary>
        public event EventHandler<MouseEventArgs> Clicked;

        public ControlBoard()
        {
            m_cellL = new TableCell { ScaleWidth = false, Control = m_containerL };
            m_cellR = new TableCell { ScaleWidth = false, Control = m_containerR };
            m_contents = new TableLayout
            {
                Rows = { new TableRow { Cells = { m_cellL, m_cellC, m_cellR } } }
            };
            // Tray 0 is created here on each side and shown at index 0. The remove methods refuse
            // index 0, so each side always has at least one tray.
            LeftTray = CreateLeftTray();
            SetLeftTray(LeftTrayIndex);
            RightTray = CreateRightTray();
            SetRightTray(RightTrayIndex);
            Content = m_contents;
            // The background canvas is set before Messages is assigned. The empty stack then finds
            // a canvas already in place, and while Theme is still null OnMessagesChanged returns
            // without changing it.
            SetCanvasBG();
            Messages = new MessageStack();
        }

        #region Trays

        /// <summary>
        /// Creates a <see cref="ControlBoardTray"/> and adds the instance to a stack on the left side of the <see cref="ControlBoard"/>.
        /// </summary>
        public ControlBoardTray CreateLeftTray()
        {
            var box = new ControlBoardTray
            {
                Spacing = LeftTraysSpacing
            };
            m_traysL.Add(box);
            return box;
        }
        /// <summary>
        /// Creates a <see cref="ControlBoardTray"/> and adds the instance to a stack on the right side of the <see cref="ControlBoard"/>.
        /// </summary>
        public ControlBoardTray CreateRightTray()
        {
            var box = new ControlBoardTray
            {
                Spacing = RightTraysSpacing
            };
            m_traysR.Add(box);
            return box;
        }
        /// <summary>
        /// Gets the visible <see cref="ControlBoardTray"/> for the left side of the <see cref="ControlBoard"/>.
        /// </summary>
        public ControlBoardTray GetLeftTray()
        {
            return GetLeftTray(LeftTrayIndex);
        }
        /// <summary>
        /// Gets the <see cref="ControlBoardTray"/> at the specified index in the left stack of containers for the <see cref="ControlBoard"/>.
        /// </summary>
        /// <param name="index"></param>
        public ControlBoardTray GetLeftTray(int index)
        {
            return m_traysL.ElementAtOrDefault(index);
        }
        /// <summary>
        /// Gets the visible <see cref="ControlBoardTray"/> for the right side of the <see cref="ControlBoard"/>.
        /// </summary>
        public ControlBoardTray GetRightTray()
        {
            return GetRightTray(RightTrayIndex);
        }
        /// <summary>
        /// Gets the <see cref="ControlBoardTray"/> at the specified index in the right stack of containers for the <see cref="ControlBoard"/>.
        /// </summary>
        /// <param name="index"></param>
        public ControlBoardTray GetRightTray(int index)
        {
            return m_traysR.ElementAtOrDefault(index);
        }
        /// <summary>
        /// Sets the visible <see cref="ControlBoardTray"/> for the left side of the <see cref="ControlBoard"/> using the specified index.
        /// </summary>
        public void SetLeftTray(int index)
        {
            // An index that is out of range is ignored, so both the visible tray and LeftTrayIndex
            // stay as they were.
            if (m_traysL.ElementAtOrDefault(index) is ControlBoardTray t)
            {
                m_containerL.Content = t;
                LeftTrayIndex = index;
            }
        }
        /// <summary>
        /// Sets the visible <see cref="ControlBoardTray"/> for the right side of the <see cref="ControlBoard"/> using the specified index.
        /// </summary>
        public void SetRightTray(int index)
        {
            if (m_traysR.ElementAtOrDefault(index) is ControlBoardTray t)
            {
                m_containerR.Content = t;
                RightTrayIndex = index;
            }
        }
        /// <summary>
        /// Removes the <see cref="ControlBoardTray"/> from the left stack at the specified index.
        /// </summary>
        public void RemoveLeftTray(int index)
        {
            // Do not remove the default container
            if (index == 0 || index >= m_traysL.Count)
                return;
            // Removing a tray does not change LeftTrayIndex or the container content. The
            // displayed tray can therefore stay on screen after it leaves the list, and the stored
            // index may then point to a different tray or to none.
            m_traysL.RemoveAt(index);
        }
        /// <summary>
        /// Removes the <see cref="ControlBoardTray"/> from the right stack at the specified index.
        /// </summary>
        public void RemoveRightTray(int index)
        {
            // Do not remove the default container
            if (index == 0 || index >= m_traysR.Count)
                return;
            m_traysR.RemoveAt(index);
        }

        #endregion

        #region Canvases

        /// <inheritdoc cref="ControlBoardTray"/>
        public virtual void ShowMessage(MessageKind kind, string message)
        {
            var canvas = new ControlBoardMessage(Theme.GetMessageColor(kind), message)
            {
                Theme = Theme
            };
            ShowCanvas(canvas);
        }
        /// <inheritdoc cref="ControlBoardTray"/>
        public virtual void ShowProgress(MessageKind kind, float position, string message)
        {
            var canvas = new ControlBoardRangeProgress(Theme.GetMessageColor(kind), position, message, ProgressBarLocation, ProgressBarHeight)
            {
                Theme = Theme
            };
            ShowCanvas(canvas);
        }
        /// <inheritdoc cref="ControlBoardTray"/>
        public virtual void ShowCanvas(ControlBoardCanvas canvas)
        {
            // Use ClearCanvas to go back to the background. A null value here throws instead of
            // clearing.
            if (canvas is null)
                throw new ArgumentNullException(nameof(canvas));
            SetCanvas(canvas);
        }
        /// <summary>
        /// Clears the visible canvas.
        /// </summary>
        public virtual void ClearCanvas()
        {
            SetCanvasBG();
        }

        #endregion

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            // A themed board has a transparent background. Setting BorderColor next rebuilds the
            // background canvas if it is the current one.
            BackgroundColor = Colors.Transparent;
            BorderColor = Theme.BorderColor;
            if (m_canvas != null)
                m_canvas.Theme = Theme;
            m_traysL.ForEach((t) => t.Theme = Theme);
            m_traysR.ForEach((t) => t.Theme = Theme);
            // Rebuilding from the message stack gives the top message a canvas with the new
            // theme's colours, and clears the board when the stack is empty.
            OnMessagesChanged();
        }
        
        /// <summary>
        /// Sets the default <see cref="BG"/> instance for the <see cref="ControlBoard"/>.
        /// </summary>
        protected void SetCanvasBG()
        {
            var canvas = new BG(BackgroundColor, BorderColor);
            SetCanvas(canvas);
        }
        /// <summary>
        /// Sets the <paramref name="canvas"/> instance for the <see cref="ControlBoard"/>.
        /// </summary>
        /// <param name="canvas"></param>
        protected void SetCanvas(ICanvas canvas)
        {
            // Every canvas change refits the canvas to the current size, updates the tray
            // visibility and queues a redraw. Passing null restores the trays to their default
            // state.
            m_canvas = canvas;
            if (m_canvas != null)
            {
                // Fit screen if setting canvas
                m_canvas.Fit(Size);
                ToggleContainers();
            }
            else
            {
                ToggleContainersDefault();
            }
            PictureProcessor.Instance.Draw(this);
        }
        /// <summary>
        /// Toggles tray visibility using the current canvas.
        /// </summary>
        protected void ToggleContainers()
        {
            var sl = m_canvas.GetTrayStyle(ControlBoardTraySide.Left);
            m_traysL.ForEach((t) => t.SetStyle(sl));
            // A Hidden style hides the whole side container, but each tray also receives the style
            // through SetStyle.
            m_containerL.Visible = ControlBoardTrayStyle.Hidden != sl;

            var sr = m_canvas.GetTrayStyle(ControlBoardTraySide.Right);
            m_traysR.ForEach((t) => t.SetStyle(sr));
            m_containerR.Visible = ControlBoardTrayStyle.Hidden != sr;
        }
        /// <summary>
        /// Toggles trays back to their default state.
        /// </summary>
        protected void ToggleContainersDefault()
        {
            var s = ControlBoardTrayStyle.Default;
            m_traysL.ForEach((t) => t.SetStyle(s));
            m_containerL.Visible = true;
            m_traysR.ForEach((t) => t.SetStyle(s));
            m_containerR.Visible = true;
        }

        #region Canvas events

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The pointer cursor is shown only when the board is enabled. OnMouseLeave always puts
            // the arrow back.
            if (Enabled && DisplayPointerCursor)
                Cursor = Cursors.Pointer;
            base.OnMouseEnter(e);
            if (m_canvas is ICanvas c)
            {
                c.HandleMouseEnter(e);
                PictureProcessor.Instance.Draw(this);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_canvas is ICanvas c)
            {
                c.HandleMouseMove(e);
                PictureProcessor.Instance.Draw(this);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
            base.OnMouseLeave(e);
            if (m_canvas is ICanvas c)
            {
                c.HandleMouseLeave(e);
                PictureProcessor.Instance.Draw(this);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Fire the click event
            if (Enabled)
                OnClicked(e);
            // Hook base event
            base.OnMouseDown(e);
            // Fire the board events
            if (m_canvas is ICanvas c)
            {
                c.HandleMouseDown(e);
                PictureProcessor.Instance.Draw(this);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_canvas is ICanvas c)
            {
                c.HandleMouseUp(e);
                PictureProcessor.Instance.Draw(this);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            m_canvas?.Fit(Size);
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            var graphics = e.Graphics;
            // The whole board, not the repainted area, so a partial repaint draws at full size.
            var bounds = new RectangleF(0, 0, Width, Height);
            // Only the side tray paddings are passed to the canvas. The layout's top and bottom
            // padding is not included.
            var padding = new Padding(LeftTraysPadding, 0, RightTraysPadding, 0);
            var border = new Padding(BorderLeft, BorderTop, BorderRight, BorderBottom);
            OnPaint(graphics, bounds, padding, border);
        }

        protected virtual void OnPaint(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
        {
            m_canvas?.Draw(graphics, bounds, padding, border);
        }

        protected virtual void OnClicked(MouseEventArgs e)
        {
            Clicked?.Invoke(this, e);
        }

        /// <summary>
        /// Subscribes event handlers for the <see cref="MessageStack"/> collection.
        /// </summary>
        /// <param name="messages"></param>
        protected void BeginMessages(MessageStack messages)
        {
            if (messages != null)
                messages.CollectionChanged += OnMessageStackChanged;
        }
        /// <summary>
        /// Unsubscribes event handlers for the <see cref="MessageStack"/> collection.
        /// </summary>
        /// <param name="messages"></param>
        protected void EndMessages(MessageStack messages)
        {
            if (messages != null)
                messages.CollectionChanged -= OnMessageStackChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // The disposed flag is set first so that HasFrames and NextFrame stop before the
            // canvas is dropped. Setting Messages to null unhooks this control from the stack.
            if (disposing)
            {
                m_disposed = true;
                Messages = null;
                m_canvas = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <inheritdoc cref="ControlBoard"/>
    public abstract class ControlBoardCanvas : ControlBoard.ICanvas
    {
        protected Theme m_theme;
        protected Color m_color = Colors.Transparent;
        protected Color m_borderColor = Colors.Transparent;

        public Theme Theme
        {
            get => m_theme;
            set
            {
                m_theme = value;
                OnPropertyChanged(nameof(Theme));
                // PropertyChanged is raised even when the value is null. The theme hook runs only
                // for a non-null value, so subclasses can read Theme there without checking for
                // null.
                if (m_theme != null)
                    OnThemeChanged();
            }
        }

        /// <inheritdoc/>
        public virtual bool HasFrames => false;

        /// <inheritdoc cref="ControlBoard.ICanvas.GetTrayStyle(ControlBoardTraySide)"/>
        public virtual ControlBoardTrayStyle GetTrayStyle(ControlBoardTraySide side) => ControlBoardTrayStyle.Default;

        /// <inheritdoc cref="RhinoCodeEditor.UI.ICanvas.Fit(Size)"/>
        public virtual void Fit(Size size)
        {
        }
        /// <inheritdoc cref="RhinoCodeEditor.UI.ICanvas.Draw(Graphics,RectangleF,Padding,Padding)"/>
        public virtual void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
        {
            // Fill bg
            graphics.FillRectangle(m_color, bounds);
            // Draw bounding borders
            DrawBorders(graphics, bounds, border);
        }

        /// <summary>
        /// Draws borders along the exterior of the <paramref name="bounds"/> by the thickness of each <see cref="Padding"/> side.
        /// </summary>
        protected virtual void DrawBorders(Graphics graphics, RectangleF bounds, Padding border)
        {
            using (var tp = new Pen(m_borderColor, border.Top))
                using (var bp = new Pen(m_borderColor, border.Bottom))
                    using (var lp = new Pen(m_borderColor, border.Left))
                        using (var rp = new Pen(m_borderColor, border.Right))
                        {
                            // Pen width follows each side's thickness. A line drawn at y = 0 is
                            // centred on the edge, so part of its width falls outside the bounds.
                            graphics.DrawLine(tp, new PointF(0, 0), new PointF(bounds.Width, 0));
                            // The bottom, left and right lines are moved inward by the bottom or
                            // right thickness. For example, a height of 30 with a bottom border of
                            // 2 puts the bottom line at y = 28.
                            graphics.DrawLine(bp, new PointF(0, bounds.Height - border.Bottom), new PointF(bounds.Width, bounds.Height - border.Bottom));
                            graphics.DrawLine(lp, new PointF(0, 0), new PointF(0, bounds.Height - border.Bottom));
                            graphics.DrawLine(rp, new PointF(bounds.Width - border.Right, 0), new PointF(bounds.Width - border.Right, bounds.Height - border.Bottom));
                        }
        }

        /// <summary>
        /// Called when the <see cref="Theme"/> is no longer <see langword="null"/> and has changed.
        /// </summary>
        protected virtual void OnThemeChanged()
        {
            m_borderColor = Theme.BorderColor;
        }

        #region Events

        protected virtual void OnMouseEnter(MouseEventArgs e) { }

        protected virtual void OnMouseMove(MouseEventArgs e) { }

        protected virtual void OnMouseLeave(MouseEventArgs e) { }

        protected virtual void OnMouseDown(MouseEventArgs e) { }

        protected virtual void OnMouseUp(MouseEventArgs e) { }

        void RhinoCodeEditor.UI.ICanvas.HandleMouseEnter(MouseEventArgs e) => OnMouseEnter(e);

        void RhinoCodeEditor.UI.ICanvas.HandleMouseMove(MouseEventArgs e) => OnMouseMove(e);

        void RhinoCodeEditor.UI.ICanvas.HandleMouseLeave(MouseEventArgs e) => OnMouseLeave(e);

        void RhinoCodeEditor.UI.ICanvas.HandleMouseDown(MouseEventArgs e) => OnMouseDown(e);


        void RhinoCodeEditor.UI.ICanvas.HandleMouseUp(MouseEventArgs e) => OnMouseUp(e);


        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            // A null or empty name would not identify a property, so no event is raised.
            if (string.IsNullOrEmpty(memberName))
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }

        #endregion
    }

    /// <inheritdoc cref="ControlBoardCanvas"/>
    public class ControlBoardMessage : ControlBoardCanvas
    {
        protected bool m_hasText = false;
        protected bool m_drawThinBar = false;
        protected ControlBoardLocation m_location;
        protected int m_height;
        protected string m_text = string.Empty;
        protected string m_adjustedText = string.Empty;
        protected Font m_font = SystemFonts.Default();
        protected Color m_textColor = Colors.White;

        public ControlBoardMessage(string message)
        {
            m_text = message;
            // A null, empty or whitespace message counts as no text, which changes which tray
            // style GetTrayStyle reports.
            m_hasText = !string.IsNullOrWhiteSpace(m_text);
            m_adjustedText = message;
        }
        public ControlBoardMessage(string message, ControlBoardLocation location, int height) : this(message)
        {
            m_location = location;
            m_height = height;
            // A height of zero or less, such as the default -1 coming from ControlBoard, selects
            // the full-height fill instead of the thin bar.
            m_drawThinBar = m_height > 0;
        }
        public ControlBoardMessage(Color color, string message) : this(message)
        {
            m_color = color;
        }
        public ControlBoardMessage(Color color, string message, ControlBoardLocation location, int height) : this(message, location, height)
        {
            m_color = color;
        }

        /// <inheritdoc/>
        public override ControlBoardTrayStyle GetTrayStyle(ControlBoardTraySide side)
        {
            // Any non-blank text hides both trays so the message can use the full width. With no
            // text, a positive bar height keeps the trays at their default style beside the thin
            // bar, while a full-height fill with no text gives TextOnMessage.
            return m_hasText ? ControlBoardTrayStyle.Hidden : m_drawThinBar ? ControlBoardTrayStyle.Default : ControlBoardTrayStyle.TextOnMessage;
        }
        /// <inheritdoc/>
        public override void Fit(Size size)
        {
            base.Fit(size);
            // Text is fitted to the control width minus one Ruler.Spacing on each side, so with a
            // width of 300 and a spacing of 8 it must fit in 284 pixels; the final argument 3 is
            // passed through to FitText unchanged. Fit runs on every SetCanvas and every size
            // change, so m_adjustedText follows resizes and is only the raw message until the
            // first Fit.
            m_adjustedText = UI.Extensions.FitText(m_text, m_font, size.Width - Ruler.Spacing * 2, 3);
        }
        /// <inheritdoc/>
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            m_font = Theme.FontSmall;
            m_textColor = Theme.MessageTextColor;
        }
        /// <inheritdoc/>
        public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
        {
            // In thin-bar mode the borders are drawn first and the coloured bar is painted over
            // them. Otherwise the borders come last so they stay visible on top of the full-height
            // fill; swapping this order hides either the bar or the borders.
            if (m_drawThinBar)
                DrawBorders(graphics, bounds, border);
            DrawMessageColor(graphics, bounds, padding, border);
            DrawMessageText(graphics, bounds, padding, border);
            if (!m_drawThinBar)
                DrawBorders(graphics, bounds, border);
        }

        /// <summary>
        /// Draws the message color using the current bounds while considering the value of <see cref="m_drawThinBar"/>.
        /// </summary>
        protected virtual void DrawMessageColor(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
        {
            if (m_drawThinBar)
            {
                // The bar is anchored to the top or the bottom edge of the bounds. For example,
                // with a height of 40 and m_height of 4 at the bottom, the bar spans y = 36 to 40.
                var y = m_location == ControlBoardLocation.Top ? 0 : bounds.Height - m_height;
                var bar = new RectangleF(
                    bounds.X, 
                    y,
                    bounds.Width,
                    m_height
                );
                graphics.FillRectangle(m_color, bar);
            }
            else
            {
                graphics.FillRectangle(m_color, bounds);
            }
        }
        /// <summary>
        /// Draws the measured <see cref="ControlBoardMessage"/> text against the right side of the canvas with a specified <see cref="Padding"/>.
        /// </summary>
        protected virtual void DrawMessageText(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
        {
            var measure = graphics.MeasureString(m_font, m_adjustedText);
            // The text is right-aligned inside the right tray padding and centred vertically. For
            // example, with bounds from 0 to 400, a measured width of 120 and a right padding of
            // 10, x is 270.
            var x = bounds.Right - measure.Width - padding.Right;
            // The vertical position is taken from the height alone and not from bounds.Y, so it
            // assumes the clip rectangle starts at the top of the control.
            var y = (bounds.Height - measure.Height) / 2;
            graphics.DrawText(m_font, m_textColor, x, y, m_adjustedText);
        }
    }
}
