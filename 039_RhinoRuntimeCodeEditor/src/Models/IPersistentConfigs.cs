/*
 * Declares a parameterless change-notification delegate and an enum of progress message kinds,
 * from loading a language to refreshing.
 */
namespace Rhino.Runtime.Code.Editor.Models;

public delegate void PersistentConfigsChangedHandler();

public enum ProgressMessageKind
{
    LoadingLanguage,
    Restoring,
    CancellingTests,
    RunningTests,
    QueryingEnvirons,
    SourcingScript,
    Diagnosing,
    Searching,
    Building,
    Previewing,
    Publishing,
    Refreshing
}
