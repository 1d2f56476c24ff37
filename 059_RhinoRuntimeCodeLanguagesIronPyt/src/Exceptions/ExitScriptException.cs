/*
 * Declares a sealed exception type that carries no data of its own.
 */
using Microsoft.Scripting;
using System;

namespace Rhino.Runtime.Code.Languages.IronPython2.Exceptions;

public sealed class ExitScriptException : Exception
{
    /// <summary>
    /// No message is passed, so Message falls back to the base default.
    /// </summary>
    public ExitScriptException()
    { }
}
