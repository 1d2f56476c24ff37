/*
 * Declares the save-outcome enum and a disposable scope that runs asynchronous actions, with or
 * without a returned value.
 */
using System;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands;

public enum SaveResult
{
    SaveCanceled,
    SaveSkipped,
    SaveSuccess,
    SaveFailed
}

public interface IWith : IDisposable
{
    Task TryExecute(Func<Task> action);
    Task<TValue> TryExecuteAsync<TValue>(Func<Task<TValue>> action);
}
