/*
 * PrepareForRemoval receives an undo ActionList before the object is removed.
 */
using Grasshopper.Undo;

namespace Grasshopper.Doc
{
    public interface IRemovalAware
    {
        void PrepareForRemoval(ActionList actions);
    }
}
