/*
 * Adapts parameterless callbacks to the WPF ICommand interface; both Execute and CanExecute ignore
 * the command parameter.
 */
namespace RhinoWindows.Input;

using System;

public class DelegateCommand : System.Windows.Input.ICommand
{
  public DelegateCommand(ExecuteCallback executeMethod, CanExecuteCallback canExecuteMethod)
  {
    if (executeMethod == null)
    {
      throw new ArgumentException("The executeMethod delegate can not be null.", nameof(executeMethod));
    }

    _executeMethod = executeMethod;
    _canExecuteMethod = canExecuteMethod;

    if (_canExecuteMethod != null)
    {
      // Enabled is seeded from a single call to the callback. After that, CanExecute keeps calling
      // the callback, so Enabled decides the result only for commands built without one.
      _enabled = _canExecuteMethod();
    }
  }

  public DelegateCommand(ExecuteCallback executeMethod)
  {
    if (executeMethod == null)
    {
      throw new ArgumentException("The executeMethod delegate can not be null.", nameof(executeMethod));
    }

    _executeMethod = executeMethod;
    _canExecuteMethod = null;
  }

  public delegate bool CanExecuteCallback();
  public delegate void ExecuteCallback();

  private readonly ExecuteCallback _executeMethod;
  private readonly CanExecuteCallback _canExecuteMethod;
  private bool _enabled = true;

  public void Execute(object parameter)
  {
    _executeMethod();
  }

  public bool CanExecute(object parameter)
  {
    if (_canExecuteMethod != null)
    {
      return _canExecuteMethod();
    }
    return Enabled;
  }

  public event EventHandler CanExecuteChanged;

  public bool Enabled
  {
    get { return _enabled; }
    set
    {
      // CanExecuteChanged is raised only on an actual change: setting false on an enabled command
      // fires once, and setting false again does nothing.
      if (_enabled == value) return;
      _enabled = value;
      CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
