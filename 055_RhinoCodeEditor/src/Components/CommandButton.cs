/*
 * Image buttons that run an editor command. The Command property, set directly or through
 * CommandBinding, copies the command's Description into the tooltip and its CanExecute into
 * Enabled. Bindings made in the constructor keep these in step and repaint when the command's Id
 * changes. Mouse movement and leaving set a hover flag, painting picks a themed icon from the
 * command, hover flag, CanExecute and size, and a mouse-up runs the subclass's ExecuteCommandAsync
 * and logs any exception. PushButton runs the command and passes the parent window to window
 * commands; ToggleButton toggles the command and shows its Mode as a toggled icon style.
 */
using RhinoCodeEditor.UI;
using System;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Components
{
    public abstract class CommandButton<TCommand> : BaseDrawable where TCommand : class, ICommand
    {
        /// <summary>
        /// Icon size; it sets the control's Size through Ruler and is what Compact reads and
        /// writes.
        /// </summary>
        protected IconSize m_size;
        protected TCommand m_command;
        protected bool m_isHover;

        protected abstract Task ExecuteCommandAsync();

        /// <summary>
        /// Builds a new binding object on each read, so callers can bind Command to a source, as
        /// ControlBoardCommandButton does with its inner button.
        /// </summary>
        public BindableBinding<CommandButton<TCommand>, TCommand> CommandBinding => new BindableBinding<CommandButton<TCommand>, TCommand>(this,
            Binding.Property<TCommand>(nameof(Command)));

        public virtual TCommand Command
        {
            get => m_command;
            set
            {
                // Assigning the same command again returns early, so the tooltip and Enabled are
                // not pushed again and no change is raised.
                if (m_command == value) { return; }

                m_command = value;
                // Tooltip and Enabled are updated before the change is raised, so listeners see a
                // button already in step with the new command.
                OnBeginCommand(m_command);
                OnPropertyChanged(nameof(Command));
            }
        }

        public BindableBinding<CommandButton<TCommand>, bool> CompactBinding => new BindableBinding<CommandButton<TCommand>, bool>(this,
            Binding.Property<bool>(nameof(Compact)));

        public bool Compact
        {
            get => IconSize.Compact == m_size;
            set
            {
                // Only a real change resizes; true maps to IconSize.Compact and false to
                // IconSize.Default.
                if ((IconSize.Compact == m_size) != value)
                {
                    m_size = value ? IconSize.Compact : IconSize.Default;
                    Size = Ruler.GetSizeOf(m_size);
                    OnPropertyChanged(nameof(Compact));
                    Invalidate(); //Invalidate entire to lay things out.  
                }
            }
        }

        public override bool Enabled {
            
            get => base.Enabled;
            set
            {
                // Clearing hover when the button is disabled means it does not paint with a hover
                // left over from before once it is enabled again.
                if (!value && m_isHover) { m_isHover = false; }

                base.Enabled = value;
            }
        }

        public bool HasCommand => m_command != null;

        public CommandButton(bool compact)
        {
            m_size = compact ? IconSize.Compact : IconSize.Default;
            Size = Ruler.GetSizeOf(m_size);

            // These three bindings read through Command, so changes to the current command's Id,
            // Description or CanExecute repaint the button, update the tooltip or set Enabled.
            this.Bind(
                Binding.Delegate<CommandButton<TCommand>, string>(null, (c, id) => Invalidate()),
                this,
                Binding.Property((CommandButton<TCommand> m) => m.Command.Id));

            this.Bind(
                Binding.Delegate<CommandButton<TCommand>, string>(null, (c, desc) => c.OnCommandDescriptionChanged(desc)),
                this,
                Binding.Property((CommandButton<TCommand> m) => m.Command.Description));

            this.Bind(
                Binding.Delegate<CommandButton<TCommand>, bool>(null, (c, canExec) => c.OnCommandCanExecuteChanged(canExec)),
                this,
                Binding.Property((CommandButton<TCommand> m) => m.Command.CanExecute));
        }

        /// <summary>
        /// Called from outside, for example by ControlBoardCommandButton when the pointer leaves
        /// its wrapper. It does nothing while disabled, because the Enabled setter already cleared
        /// hover.
        /// </summary>
        public void OnMouseLeft()
        {
            if (Enabled)
            {
                m_isHover = false;
                Invalidate();
            }
        }

        protected virtual void OnCommandDescriptionChanged(string description)
        {
            ToolTip = description;
        }

        protected virtual void OnCommandCanExecuteChanged(bool canExec)
        {
            Enabled = canExec;
        }

        protected virtual IconStyle GetStyle()
        {
            var style = (m_isHover ? IconStyle.Hover : IconStyle.Default);
            // With no command, or one that cannot execute, Off is combined into the style;
            // otherwise OR-ing the style with itself leaves it unchanged. Example: hovered and
            // executable gives Hover, while hovered with no command gives Hover combined with Off.
            style |= (Command?.CanExecute ?? false) ? style : IconStyle.Off;
            return style;
        }

        /// <summary>
        /// A null command clears the tooltip and disables the button.
        /// </summary>
        protected virtual void OnBeginCommand(TCommand command)
        {
            if (command != null)
            {
                var commandObj = command;
                OnCommandDescriptionChanged(commandObj.Description);
                OnCommandCanExecuteChanged(commandObj.CanExecute);
            }
            else
            {
                OnCommandDescriptionChanged(string.Empty);
                OnCommandCanExecuteChanged(false);
            }
        }

        protected virtual void EndCommand(TCommand command)
        {

        }

        /// <summary>
        /// Runs the command on every mouse-up the control receives. The method is async void, so
        /// this catch keeps an exception from escaping into the UI synchronization context and logs
        /// it instead.
        /// </summary>
        protected override async void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            try
            {
            
                await ExecuteCommandAsync();
            
            }
            catch (Exception ex) 
            { 
            
                RhinoCode.Logger.Error(ex.ToString());
            
            }
            
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Hover is set only while the command can execute, so a button that cannot run never
            // shows the hover style.
            if (Command?.CanExecute ?? false)
            {
                m_isHover = true;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            m_isHover = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // If the theme has no icon for this command, style and size, nothing is drawn. The
            // icon is centred in the clip rectangle: a 24-pixel-wide area and a 16-pixel icon give
            // x = 4.
            if (Theme.TryGetIcon(m_command, out var icon, GetStyle(), m_size))
            {
                int x = Convert.ToInt32((e.ClipRectangle.Width - icon.Width) / 2f);
                int y = Convert.ToInt32((e.ClipRectangle.Height - icon.Height) / 2f);
                e.Graphics.DrawImage(icon, x, y);
            }
        }
    }

    public class PushButton : CommandButton<ICommand>
    {
        public PushButton(bool compact = false) : base(compact)
        { }

        protected override async Task ExecuteCommandAsync()
        {
            try
            {
                
                // Window commands get the parent window found up the control tree and no
                // cancellation; every other command runs through the parameterless Execute.
                if (Command is Commands.IWindowCommand c)
                {
                    var window = this.FindParent<Window>(null);
                    await c.Execute(window, System.Threading.CancellationToken.None);
                }
                else 
                {
                    await Command?.Execute();    
                }
            
            }
            catch (Exception ex)
            {

                // Errors from either path are logged here with a prefix that marks them as coming
                // from the UI.
                RhinoCode.Logger.Error($"Error on running command from ui | {ex}");

            }
        }
    }

    public class ToggleButton : CommandButton<IToggleCommand>
    {
        protected bool m_toggled = false;

        public ToggleButton(bool compact = false) : base(compact)
        {
            // Copies the command's Mode into m_toggled and repaints. The binding goes through
            // Command, so it follows whichever command is current.
            this.Bind(
                Binding.Delegate<ToggleButton, bool>(null, (c, mode) => c.OnCommandModeChanged(mode)),
                this,
                Binding.Property((ToggleButton m) => m.Command.Mode));
        }

        /// <summary>
        /// For this button type Toggle takes the place of Execute, and no cancellation is passed.
        /// </summary>
        protected override Task ExecuteCommandAsync() => Command?.Toggle(System.Threading.CancellationToken.None);

        protected override IconStyle GetStyle()
        {
            var style = base.GetStyle();
            // Toggled is added on top of the Hover and Off styles that the base chose.
            style |= m_toggled ? IconStyle.Toggled : style;
            return style;
        }

        protected virtual void OnCommandModeChanged(bool mode)
        {
            m_toggled = mode;
            Invalidate();
        }
    }
}
