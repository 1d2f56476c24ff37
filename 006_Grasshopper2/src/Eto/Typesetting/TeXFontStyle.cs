/*
 * Three typesetting font styles: body, math and code.
 */
namespace Eto.Typesetting;

internal enum TeXFontStyle
{
  Body,
  
  Math,
  
  Code,
}
