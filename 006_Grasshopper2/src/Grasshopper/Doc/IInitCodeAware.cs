/*
 * Lets an object be initialised from a single string of code.
 */
namespace Grasshopper.Doc
{
    public interface IInitCodeAware
    {
        void Initialise(string initCode);
    }
}
