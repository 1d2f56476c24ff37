/*
 * Base for editor properties that report every change under one INotifyPropertyChanged name,
 * TriggerProperty, raised through Application.Instance.Invoke. Subclasses record what changed in
 * CurrentChange and call Trigger. BatchChange and Silent return transactions that hold back
 * triggers until they are disposed; BatchChange then raises one notification and Silent raises
 * none. Exceptions from listeners are logged instead of thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor;

internal abstract class Property<TScope, TChange> :
    IProperty<TScope, TChange>, INotifyPropertyChanged, IDisposable
    where TScope : Enum
    where TChange : IPropertyChange<TScope>
{
    public abstract TChange CurrentChange { get; }

    /// <summary>
    /// False inside a transaction and after Dispose; Trigger then does nothing.
    /// </summary>
    private bool _allowTrigger = true;

    protected Property() {}

    #region Transactions
    
    public ITransaction BatchChange() => new T(this);
    public ITransaction Silent() => new T(this, false);

    private sealed class T : ITransaction
    {
        private readonly Property<TScope, TChange> _prop;
        private readonly bool _prevAllowTrigger;
        private readonly bool _commitOnDispose = true;

        public T(Property<TScope, TChange> prop, bool commitOnDispose = true)
        {
            // Saving the previous flag lets transactions nest: an inner one restores false, so its
            // Trigger returns early and only the outermost fires.
            _prevAllowTrigger = prop._allowTrigger;
            _prop = prop;
            _prop._allowTrigger = false;
            _commitOnDispose = commitOnDispose;
        }

        public void Dispose()
        {
            _prop._allowTrigger = _prevAllowTrigger;
            if (_commitOnDispose)
                _prop.Trigger();
        }
    }
    
    #endregion

    #region Properties

    public object TriggerProperty { get; private set; } = new();

    #endregion

    protected void Trigger()
    {
        if (!_allowTrigger)
            return;
        
        try
        {
            OnPropertyChanged(nameof(TriggerProperty));
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error triggering property change on {GetType()} | {e}");
        }
    }
    
    protected void TriggerWith(Action action)
    {
        try
        {
            // Inside a transaction the action still runs on the UI thread, but no notification is
            // raised.
            if (_allowTrigger)
                OnPropertyChangedWith(action, nameof(TriggerProperty));
            else
                Application.Instance.Invoke(action);
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error triggering property change on {GetType()} on main thread | {e}");
        }
    }

    public void Dispose()
    {
        // Cleared before Dispose(true), so Trigger and TriggerWith do nothing during and after
        // subclass cleanup.
        _allowTrigger = false;
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    protected virtual void Dispose(bool disposing) {}

    #region INotifyPropertyChanged
    
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string memberName = default)
    {
        Application.Instance.Invoke(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName)));
    }
    
    protected void OnPropertyChangedWith(Action action, [CallerMemberName] string memberName = default)
    {
        Application.Instance.Invoke(() =>
        {
            action.Invoke();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        });
    }
    
    #endregion
}
