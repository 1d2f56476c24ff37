/*
 * The three element kinds reported by ITeXElement: box, glue and penalty.
 */
namespace Eto.Typesetting;

public enum TeXType
{
  Box,
  Glue,
  Penalty,
}
