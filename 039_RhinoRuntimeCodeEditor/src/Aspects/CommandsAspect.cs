/*
 * Holds the registered commands of one type and binds each one as it is added. Commands come in
 * through Register, or through GetInstance and GetNewInstance, which create and register a command
 * on request; either way BindCommand runs before the command joins m_items. ExposureFilter decides
 * which commands count as exposed, and the editor-specific subclass binds each command's Locked to
 * this aspect's Locked. Disposing the aspect disposes each command it holds.
 */
using Rhino.Runtime.Code.Editor.Commands;
using System.Linq;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class CommandsAspect<TCommand> :
    ListAspect<TCommand, ICommand>,
    ICommandsAspect
    where TCommand : ICommand
  {
    protected CommandExposureFilter m_exposure =
      CommandExposureFilter.Public;

    protected bool m_locked = false;


    public CommandExposureFilter ExposureFilter
    {
      get => m_exposure;
      set
      {
        if (m_exposure == value) return;
        m_exposure = value;
        OnPropertyChanged(nameof(ExposureFilter));
      }
    }

    public bool Locked
    {
      get => m_locked;
      set
      {
        if (m_locked == value) return;
        m_locked = value;
        OnPropertyChanged(nameof(Locked));
      }
    }

    public bool IsExposed(ICommand command)
    {
      // Maps the command's single exposure level to the matching filter flag; with the filter set
      // to Public and Developer, a Tester command is not exposed. Any other exposure value returns
      // false.
      switch (command.Exposure)
      {
        case CommandExposure.Public:
          return m_exposure.HasFlag(CommandExposureFilter.Public);
        case CommandExposure.Developer:
          return m_exposure.HasFlag(CommandExposureFilter.Developer);
        case CommandExposure.Tester:
          return m_exposure.HasFlag(CommandExposureFilter.Tester);
      }

      return false;
    }

    void ICommandsAspect.Register(ICommand command)
    {
      if (command is TCommand t)
      {
        Register(t);
      }
      else
      {
        // Commands of another type are rejected with an exception rather than ignored.
        throw new ArgumentTypeException(nameof(command), typeof(TCommand));
      }
    }

    public virtual void Register(TCommand command)
    {
      // Binding happens before the add, so a command is never listed unbound; Register itself does
      // not check for duplicates.
      BindCommand(command);
      m_items.Add(command);
    }

    public bool TryGet<T>(out T command) where T : ICommand
    {
      command = Get<T>();
      // False when no registered command is assignable to T.
      return !(command is null);
    }

    public T Get<T>() where T : ICommand
    {
      return m_items.OfType<T>().FirstOrDefault();
    }

    public virtual void StorePrefs(IAspectPrefs prefs) { }

    public virtual void LoadPrefs(IAspectPrefs prefs) { }

    protected abstract void BindCommand(TCommand c);

    protected virtual T FindInstance<T>() where T : TCommand
    {
      return m_items.OfType<T>().FirstOrDefault();
    }

    protected virtual T GetInstance<T>() where T : TCommand, new()
    {
      // Reuses an instance FindInstance returns; otherwise a new one is created, bound and
      // registered.
      var existing = FindInstance<T>();
      if (existing != null) return existing;
      return GetNewInstance<T>();
    }

    protected virtual T GetNewInstance<T>() where T : TCommand, new()
    {
      var instance = new T();
      BindCommand(instance);
      m_items.Add(instance);
      return instance;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        foreach (var item in m_items)
          item.Dispose();
      }

      base.Dispose(disposing);
    }
  }


  public abstract class CommandsAspect<TEditor, TCommand>
    : CommandsAspect<IEditorCommand>
    where TEditor : IEditor
    where TCommand : IEditorCommand
  {
    protected TEditor m_editor;

    protected CommandsAspect(TEditor editor)
    {
      m_editor = editor;
    }

    protected override void BindCommand(IEditorCommand c)
    {
      // Keys are bound only if the command is exposed at bind time; a later ExposureFilter change
      // does not revisit commands already registered.
      if (IsExposed(c))
      {
        c.BindKeys(m_editor.Options.KeyOptionsAspect);
      }

      // The command's Locked is bound to this aspect's Locked, so setting Locked here locks or
      // unlocks every command bound through this method.
      c.Bind<CommandsAspect<TEditor, TCommand>, bool>(
        (bool e) => c.Locked = e,
        this,
        (aspect) => aspect.Locked);

      c.Bind(m_editor);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_editor = default(TEditor);
      }

      base.Dispose(disposing);
    }
  }
}
