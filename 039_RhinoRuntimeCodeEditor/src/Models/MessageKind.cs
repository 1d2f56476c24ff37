/*
 * Message severities declared from critical error down to ok.
 */
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor.Models;

public enum MessageKind
{
    CriticalError,
    PlatformError,
    Error,
    Warning,
    Information,
    Ok
}
