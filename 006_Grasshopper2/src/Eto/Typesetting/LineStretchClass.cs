/*
 * Four grades of line stretch, from Tight to VeryLoose.
 */
namespace Eto.Typesetting;

public enum LineStretchClass
{
  Tight,
  
  Decent,
  
  Loose,
  
  VeryLoose,
}
