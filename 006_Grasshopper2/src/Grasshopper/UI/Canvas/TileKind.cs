/*
 * Five tile kinds: two prefixed File, three prefixed Command.
 */
namespace Grasshopper.UI.Canvas
{
  public enum TileKind : int
  {
    FileRecent,
    FileTutorial,
    CommandRestore,
    CommandOpen,
    CommandSandbox
  }
}
