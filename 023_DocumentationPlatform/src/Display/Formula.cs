/*
 * Declares two internal enumerations: the three ways a formula can be laid out, and the kinds of
 * parts a formula is built from, with Error as the last kind.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace DocumentationPlatform.Display
{
    enum FormulaStyle
    {
        Inline,
        Display,
        Block
    }

    enum FormulaKind
    {
        Row,
        Identifier,
        Number,
        Operator,
        Delimiter,
        Function,
        Text,
        Upright,
        Space,
        Fraction,
        Root,
        Scripts,
        Fence,
        Accent,
        Style,
        Error
    }
}
