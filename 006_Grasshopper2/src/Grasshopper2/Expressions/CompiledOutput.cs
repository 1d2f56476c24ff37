/*
 * Declares a three-valued enum naming kinds of compiled output.
 */
namespace Grasshopper2.Expressions;

/// <summary>
/// Assembly is value zero, so an unset CompiledOutput defaults to Assembly.
/// </summary>
public enum CompiledOutput { Assembly, ConsoleApplication, WindowsApplication }
