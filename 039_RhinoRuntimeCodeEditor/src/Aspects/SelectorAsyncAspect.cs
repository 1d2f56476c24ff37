/*
 * Serializes refreshes: RefreshItems is sealed to run the subclass's SafeRefreshItems under a
 * one-slot semaphore, so only one runs at a time, and to skip it when its token was cancelled
 * while waiting. IsQuerying is a flag for subclasses that notifies only on change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class SelectorAsyncAspect<T>(
    int defaultIndex
) : SelectorAspect<T>(defaultIndex), ISelectorAsyncAspect<T>
{
    protected readonly SemaphoreSlim m_lock = new(1, 1);
    protected bool m_quering;

    public bool IsQuerying
    {
        get => m_quering;
        protected set
        {
            if (m_quering != value)
            {
                m_quering = value;
                OnPropertyChanged();
            }
        }
    }

    protected abstract Task SafeRefreshItems(CancellationToken token);

    protected sealed override async Task RefreshItems(CancellationToken token)
    {
        await m_lock.WaitAsync();
        try
        {
            // Checked after the wait, so a refresh queued behind a slower one is dropped if its
            // token was cancelled meanwhile.
            if (token.IsCancellationRequested)
            {
                return;
            }
            await SafeRefreshItems(token);
        }
        finally
        {
            m_lock.Release();
        }
    }
}
