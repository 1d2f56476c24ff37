/*
 * Reports whether moves remain and steps on to the next one.
 */
namespace Rhino.Runtime.Code.Editor.UI;

public interface IBody
{
    bool HasMoves { get; }
    void NextMove();
}
