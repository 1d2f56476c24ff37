/*
 * Try-style lookup of a named value at a path and item index, with the value returned through out.
 */
namespace Grasshopper2.Expressions
{
    public delegate bool Resolve(string name, int path, int item, out object value);
}
