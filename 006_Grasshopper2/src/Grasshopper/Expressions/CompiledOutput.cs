/*
 * Three compiled output kinds; Assembly is zero, the default.
 */
namespace Grasshopper.Expressions
{
    public enum CompiledOutput
    {
        Assembly,
        ConsoleApplication,
        WindowsApplication,
    }
}
