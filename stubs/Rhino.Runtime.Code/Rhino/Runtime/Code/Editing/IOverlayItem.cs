// Stand-in for the host scripting core (Rhino.Runtime.Code): an item drawn over a code editor.

namespace Rhino.Runtime.Code.Editing;

public interface IOverlayItem
{
}
