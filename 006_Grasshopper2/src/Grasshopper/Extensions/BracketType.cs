/*
 * Declared without a modifier, so it is internal to its assembly.
 */
namespace Grasshopper.Extensions
{
    enum BracketType
    {
        AngleBracket,
        CurlyBrace,
        SquareBracket,
        Parenthesis
    }
}
