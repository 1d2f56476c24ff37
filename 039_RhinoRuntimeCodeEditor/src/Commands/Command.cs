using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Attribute to specify command identity (ID) and exposure level in editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class CommandIdentityAttribute : Attribute
    {
        /// <summary>
        /// Gets the command ID.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the command exposure level.
        /// </summary>
        public CommandExposure Exposure { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandIdentityAttribute"/> class.
        /// </summary>
        /// <param name="id">The command ID.</param>
        /// <param name="exposure">The command exposure level.</param>
        public CommandIdentityAttribute(string id, CommandExposure exposure = CommandExposure.Public)
        {
            Id = id;
            Exposure = exposure;
        }
    }
    
    /// <summary>
    /// Simple command without arguments
    /// </summary>
    public abstract class Command : Binder, ICommand
    {
        protected string m_id = string.Empty;
        protected string m_title = string.Empty;
        protected string m_longTitle = string.Empty;
        protected string m_descr = string.Empty;
        protected string m_group = string.Empty;
        protected CommandKeys m_keys = CommandKeys.None;
        protected CommandExposure m_exposure;
        protected bool m_canExecute;
        protected bool m_locked;

        /// <summary>
        /// Instantiate a new command and initializes ID and exposure level from the
        /// attribute if there is one.
        /// </summary>
        protected Command()
        {
            // The attribute is searched with inheritance, so a subclass without its own attribute
            // takes the ID and exposure of its base class.
            var att = GetType().GetCustomAttributes(typeof(CommandIdentityAttribute), true).
                FirstOrDefault() as CommandIdentityAttribute;

            if (att != null)
            {
                m_id = att.Id;
                m_exposure = att.Exposure;
            }
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public abstract Task Execute(CancellationToken token);

        /// <summary>
        /// A one-word ID for the command.
        /// </summary>
        public virtual string Id
        {
            get => m_id;
            protected set
            {
                // Null is stored as an empty string, so Id never returns null.
                value ??= string.Empty;

                // Change notification fires only on a real change.
                if (m_id != value)
                {
                    m_id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        /// <summary>
        /// A one-word title for the command.
        /// </summary>
        public virtual string Title
        {
            get => m_title;
            protected set
            {
                // Null is stored as an empty string, so Title never returns null.
                value ??= string.Empty;

                if (m_title != value)
                {
                    m_title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// A long title for the command.
        /// </summary>
        public virtual string LongTitle
        {
            // When no long title is set, the short title is returned instead.
            get => !string.IsNullOrEmpty(m_longTitle)
                ? m_longTitle
                : m_title;

            protected set
            {
                // Null is stored as an empty string, so the fallback to Title applies.
                value ??= string.Empty;

                if (m_longTitle != value)
                {
                    m_longTitle = value;
                    OnPropertyChanged(nameof(LongTitle));
                }
            }
        }

        /// <summary>
        /// A description of the command.
        /// </summary>
        public virtual string Description
        {
            get => m_descr;
            protected set
            {
                // Null is stored as an empty string, so Description never returns null.
                value ??= string.Empty;

                if (m_descr != value)
                {
                    m_descr = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// The commands group.
        /// </summary>
        public virtual string Group
        {
            get => m_group;
            protected set
            {
                // Unlike the other text properties, null is stored as is and the change is raised
                // on every set, even with an equal value.
                m_group = value;
                OnPropertyChanged(nameof(Group));
            }
        }

        /// <summary>
        /// A flag that describes whether this command can currently
        /// be executed.
        /// </summary>
        public virtual bool CanExecute
        {
            // Locking overrides the stored flag without changing it, so unlocking restores the
            // previous state.
            get => m_canExecute && !m_locked;
            protected set
            {
                if (m_canExecute != value)
                {
                    m_canExecute = value;
                    OnPropertyChanged(nameof(CanExecute));
                }
            }
        }

        /// <summary>
        /// A flag that describes how the command should be exposed.
        /// Usually indicates if the command should be included in a menu.
        /// </summary>
        public virtual CommandExposure Exposure
        {
            get => m_exposure;
            protected set
            {
                if (m_exposure != value)
                {
                    m_exposure = value;
                    OnPropertyChanged(nameof(Exposure));
                }
            }
        }

        /// <summary>
        /// Keyboard keys set to trigger this command. Main usage is for menus and tooltip sub-title.
        /// </summary>
        public virtual CommandKeys Keys
        {
            get => m_keys;
            protected set
            {
                // Equals is called on the current keys, which start as CommandKeys.None, so a null
                // value compares unequal and is stored.
                if (!m_keys.Equals(value))
                {
                    m_keys = value;
                    OnPropertyChanged(nameof(Keys));
                }
            }
        }

        /// <summary>
        /// A flag that describes whether this command is locked,
        /// locked commands can not execute.
        /// </summary>
        public bool Locked
        {
            get => m_locked;
            set
            {
                if (m_locked != value)
                {
                    m_locked = value;
                    // CanExecute depends on Locked, so both notifications are raised.
                    OnPropertyChanged(nameof(Locked));
                    OnPropertyChanged(nameof(CanExecute));
                }
            }
        }

        /// <summary>
        /// Execute this command
        /// </summary>
        public Task Execute()
        {
            return Execute(CancellationToken.None);
        }

        /// <summary>
        /// Binds keys.
        /// </summary>
        /// <param name="keys"></param>
        public virtual void BindKeys(CommandKeys keys)
        {
            Keys = keys;
        }

        /// <summary>
        /// Binds keys.
        /// </summary>
        /// <param name="keys"></param>
        public virtual void BindKeys(IKeyOptionsAspect keys)
        {
            // Registration is delegated to the key options aspect; that aspect decides which keys
            // end up bound.
            keys.Keys.Register(this);
        }

        /// <summary>
        /// Returns true if this command passes the filter specified.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public virtual bool Passes(string filter)
        {
            // Only the title is lowered, so a filter with uppercase letters never matches.
            return string.IsNullOrWhiteSpace(filter) || Title.ToLower().Contains(filter);
        }
    }

    /// <summary>
    /// Command with arguments.
    /// </summary>
    public abstract class Command<TArgs> : Command, ICommand<TArgs>
    {
        protected TArgs m_defaultArgs;

        /// <summary>
        /// Instantiate a new command without default arguments.
        /// </summary>
        protected Command()
        {
        }

        /// <summary>
        /// Instantiate a new command and sets the default arguments.
        /// </summary>
        protected Command(TArgs defaultArgs)
        {
            m_defaultArgs = defaultArgs;
        }

        /// <summary>
        /// Running without arguments uses the default arguments; when they are null it completes
        /// without doing anything.
        /// </summary>
        public sealed override Task Execute(CancellationToken token)
        {
            var args = m_defaultArgs;
            if (args is not null)
            {
                return Execute(args, token);
            }

            return Task.CompletedTask;
        }

        public abstract Task Execute(TArgs args, CancellationToken token);
    }

    /// <summary>
    /// Command with switch/toggle arguments.
    /// </summary>
    public abstract class SwitchCommand<TMode> : Command, ISwitchCommand<TMode>
    {
        protected TMode m_mode;

        /// <summary>
        /// Name of this command's mode
        /// </summary>
        public TMode Mode
        {
            get => m_mode;
            protected set
            {
                // The object cast lets a null check work for an unconstrained TMode; value types
                // are never null.
                if ((object)value is null)
                    throw new ArgumentNullException(nameof(Mode));

                TMode n = value;
                // Equals is called on the current mode, so a reference-type mode must not start
                // out null.
                if (!m_mode.Equals(n))
                {
                    m_mode = n;
                    OnPropertyChanged(nameof(Mode));
                    // Subclasses are told only after the new mode is stored and announced.
                    OnModeChanged();
                }
            }
        }

        /// <summary>
        /// Instantiate a new switch command and sets the default mode.
        /// </summary>
        /// <param name="defaultMode">The default mode.</param>
        protected SwitchCommand(TMode defaultMode)
        {
            m_mode = defaultMode;
        }
        
        /// <summary>
        /// Switches this command to the next mode.
        /// </summary>
        public sealed override Task Execute(CancellationToken token)
        {
            // Execute always switches to the mode returned by NextMode; subclasses implement the
            // change in Switch.
            return Switch(NextMode(), token);
        }

        /// <summary>
        /// Switches to mode specified.
        /// </summary>
        public abstract Task Switch(TMode mode, CancellationToken token);

        /// <summary>
        /// Safely returns the next mode.
        /// </summary>
        protected abstract TMode NextMode();

        /// <summary>
        /// On mode changed callback
        /// </summary>
        protected virtual void OnModeChanged()
        {
        }
    }

    /// <summary>
    /// Command with toggle argument.
    /// </summary>
    public abstract class ToggleCommand : SwitchCommand<bool>, IToggleCommand
    {
        /// <summary>
        /// Instantiates a new toggle command with the default mode.
        /// </summary>
        /// <param name="defaultMode"></param>
        protected ToggleCommand(bool defaultMode)
            : base(defaultMode)
        {
        }

        /// <summary>
        /// Toggles the current mode.
        /// </summary>
        public Task Toggle(CancellationToken token)
        {
            // Toggle is Execute under another name, so it switches to the opposite of the current
            // Mode.
            return Execute(token);
        }

        /// <summary>
        /// Toggles the mode value.
        /// </summary>
        protected override bool NextMode()
        {
            return !Mode;
        }
    }
    
    /// <summary>
    /// Aspect owned simple command
    /// </summary>
    public abstract class AspectCommand<TModel>
        : Command, IAspectCommand<TModel>
        where TModel : IAspect
    {
        protected TModel m_model;

        /// <summary>
        /// Instantiate a new aspect owned command
        /// </summary>
        protected AspectCommand()
        {
        }

        /// <summary>
        /// Instantiate a new aspect owned command
        /// </summary>
        protected AspectCommand(TModel model)
        {
            m_model = model;
        }

        /// <summary>
        /// Binds an aspect model to the command.
        /// </summary>
        public virtual void Bind(TModel model)
        {
            m_model = model;
        }
    }

    /// <summary>
    /// Aspect owned command with arguments
    /// </summary>
    public abstract class AspectCommand<TModel, TArgs>
        : Command<TArgs>, IAspectCommand<TModel>
        where TModel : IAspect
    {
        protected TModel m_model;

        /// <summary>
        /// Instantiates a new aspect owned command with the given default arguments.
        /// </summary>
        /// <param name="defaultArgs"></param>
        protected AspectCommand(TArgs defaultArgs)
            : base(defaultArgs)
        {
        }

        /// <summary>
        /// Instantiates a new aspect owned command with the given default arguments.
        /// </summary>
        /// <param name="defaultArgs"></param>
        protected AspectCommand(TModel model, TArgs defaultArgs)
            : base(defaultArgs)
        {
            m_model = model;
        }

        /// <summary>
        /// Binds an aspect model to the command.
        /// </summary>
        public virtual void Bind(TModel model)
        {
            m_model = model;
        }
    }

    /// <summary>
    /// Aspect owned command with a switch/toggle argument.
    /// </summary>
    public abstract class AspectSwitchCommand<TModel, TMode>
        : SwitchCommand<TMode>, IAspectCommand<TModel>
        where TModel : IAspect
    {
        protected TModel m_model;

        /// <summary>
        /// Instantiates a new aspect owned switching command with the given default mode.
        /// </summary>
        /// <param name="defaultMode"></param>
        protected AspectSwitchCommand(TMode defaultMode)
            : base(defaultMode)
        {
        }

        /// <summary>
        /// Instantiates a new aspect owned switching command with the given default mode.
        /// </summary>
        /// <param name="defaultMode"></param>
        protected AspectSwitchCommand(TModel model, TMode defaultMode)
            : base(defaultMode)
        {
            m_model = model;
        }

        /// <summary>
        /// Binds an aspect model to the command.
        /// </summary>
        public virtual void Bind(TModel model)
        {
            m_model = model;
        }
    }

    /// <summary>
    /// Aspect owned command with a toggle argument.
    /// </summary>
    public abstract class AspectToggleCommand<TModel>
        : ToggleCommand, IAspectCommand<TModel>
        where TModel : IAspect
    {
        protected TModel m_model;

        /// <summary>
        /// Instantiates a new aspect owned switching command with the given default mode.
        /// </summary>
        /// <param name="defaultMode"></param>
        protected AspectToggleCommand(bool defaultMode)
            : base(defaultMode)
        {
        }

        /// <summary>
        /// Instantiates a new aspect owned switching command with the given default mode.
        /// </summary>
        /// <param name="defaultMode"></param>
        protected AspectToggleCommand(TModel model, bool defaultMode)
            : base(defaultMode)
        {
            m_model = model;
        }

        /// <summary>
        /// Binds an aspect model to the command.
        /// </summary>
        public virtual void Bind(TModel model)
        {
            m_model = model;
        }
    }

    /// <summary>
    /// Represents identity information for undoable actions, including a unique identifier and a display title.
    /// Provides functionality for creating new identities with optional custom IDs and includes a static empty identity instance.
    /// </summary>
    public class ActionIdentity
    {
        /// <summary>
        /// Gets the action id.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the action title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionIdentity"/> class.
        /// </summary>
        /// <param name="title">The action title.</param>
        public ActionIdentity(string title)
            : this(Guid.NewGuid(), title)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionIdentity"/> class.
        /// </summary>
        /// <param name="id">The action ID.</param>
        /// <param name="title">The action title.</param>
        public ActionIdentity(Guid id, string title)
        {
            // Guid.Empty with an empty title marks None, the identity returned when a stack is
            // empty.
            Id = id;
            Title = title;
        }

        /// <summary>
        /// Gets the action on that does not do anything.
        /// </summary>
        public static ActionIdentity None { get; } =
            new ActionIdentity(Guid.Empty, string.Empty);
    }
    
    /// <summary>
    /// Represents a base implementation for actions that can be performed by a command.
    /// </summary>
    public abstract class CommandAction : IAction
    {
        /// <summary>
        /// Gets the action identity.
        /// </summary>
        public ActionIdentity Identity { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAction"/> class.
        /// </summary>
        /// <param name="identity">The action identity.</param>
        public CommandAction(ActionIdentity identity)
        {
            Identity = identity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAction"/> class.
        /// </summary>
        /// <param name="title">The action title.</param>
        public CommandAction(string title)
        {
            Identity = new(title);
        }

        /// <inherits />
        public abstract Task Redo(CancellationToken token);

        /// <inherits />
        public abstract Task Undo(CancellationToken token);
    }

    /// <summary>
    /// Represents an action performed on a specific command, providing undo/redo capabilities.
    /// </summary>
    /// <typeparam name="TCommand">The type of the command, must implement <see cref="ICommand"/>.</typeparam>
    public abstract class CommandAction<TCommand> : CommandAction
        where TCommand : ICommand
    {
        protected readonly TCommand m_command;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAction{TCommand}"/> class with a specific action ID.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="identity">The action identity.</param>
        public CommandAction(TCommand command, ActionIdentity identity)
            : base(identity)
        {
            m_command = command;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAction{TCommand}"/> class with a specific action ID.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="title">The action title.</param>
        public CommandAction(TCommand command, string title)
            : base(title)
        {
            m_command = command;
        }
    }
    
    /// <summary>
    /// Represents a command action that toggles a boolean state, supporting undo and redo operations.
    /// </summary>
    public class ToggleCommandAction : CommandAction<IToggleCommand>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleCommandAction"/> class with a specific action ID.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="identity">The action identity.</param>
        public ToggleCommandAction(IToggleCommand command, ActionIdentity identity)
            : base(command, identity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleCommandAction"/> class with a specific action ID.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="title">The action title.</param>
        public ToggleCommandAction(IToggleCommand command, string title)
            : base(command, new ActionIdentity(title))
        {
        }

        /// <inherits />
        public override Task Redo(CancellationToken token)
        {
            // Redo and Undo both flip the toggle, so the action depends on the current state
            // matching the state expected at that point.
            return m_command.Toggle(token);
        }

        /// <inherits />
        public override Task Undo(CancellationToken token)
        {
            return m_command.Toggle(token);
        }
    }
}
