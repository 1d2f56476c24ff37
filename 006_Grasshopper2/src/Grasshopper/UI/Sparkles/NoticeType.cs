/*
 * Notice kinds: statuses 1 to 4 and arrows from 100; zero has no name.
 */
namespace Grasshopper.UI.Sparkles
{
  public enum NoticeType
  {
    Attention = 1,
    Success = 2,
    Warning = 3,
    Failure = 4,

    ArrowUp = 100,
    ArrowRight = 101,
    ArrowDown = 102,
    ArrowLeft = 103,
  }
}
