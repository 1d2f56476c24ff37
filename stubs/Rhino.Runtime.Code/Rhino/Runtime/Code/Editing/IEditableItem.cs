// Stand-in for the host scripting core (Rhino.Runtime.Code): an item whose text can be edited.

namespace Rhino.Runtime.Code.Editing;

public interface IEditableItem
{
}
