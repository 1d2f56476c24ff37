/*
 * Byte-sized enum of five states; Empty is zero, the default value.
 */
namespace Grasshopper2.Imaging
{
  enum TextureState : Byte
  {
    Empty,
    QuickComputing,
    QuickCached,
    PrettyComputing,
    PrettyCached
  }
}
