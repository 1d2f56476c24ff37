/*
 * Three display modes, implicitly numbered 0 for Icon, 1 for Name and 2 for Application.
 */
namespace Grasshopper2.Components;

public enum NameIconMode
{
  Icon,
  Name,
  Application
}
