/*
 * Declares private canvas enums whose members name kinds of dropped content, and pan or zoom modes
 * for nested navigation.
 */
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.Canvas;

public sealed partial class Canvas : FlexControl
{
  private enum DropType
  {
    Object,
    Image,
    Text,
    File,
    TxtFile,
    GhzFile,
    GhzTutorial,
    GhzDocumentation,
    GhData,
    Snippet,
    ModelFile,
    ImageFile
  }

  private enum NestedGestureMotion
  {
    Pan,
    Zoom
  }

  private enum NestedNavMode
  {
    None,
    Pan,
    Zoom
  }
}
