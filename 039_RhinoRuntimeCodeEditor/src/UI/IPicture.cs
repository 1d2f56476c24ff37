/*
 * Reports whether frames remain and steps on to the next one.
 */
namespace Rhino.Runtime.Code.Editor.UI;

public interface IPicture
{
    bool HasFrames { get; }
    void NextFrame();
}
