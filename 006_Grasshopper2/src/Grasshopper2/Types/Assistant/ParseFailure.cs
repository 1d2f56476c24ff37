/*
 * Describes a parse error as a message plus the character range it covers, where the default range
 * from 0 to int.MaxValue stands for the whole input.
 */
using System;

namespace Grasshopper2.Types.Assistant;

public class ParseFailure
{
    public ParseFailure(string message, int from = 0, int to = int.MaxValue)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentNullException(nameof(message));
        }

        this.Message = message;
        // From becomes the smaller of from and to, floored at 0, and To the larger. For example,
        // from 7 and to 3 gives From 3 and To 7.
        this.From = Maths.Max(0, Maths.Min(from, to));
        this.To = Maths.Max(0, from, to);
    }

    /// <summary>
    /// Blank or null text converts to a null failure rather than throwing, so returning an empty
    /// string means no failure.
    /// </summary>
    public static implicit operator ParseFailure(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return null;
        }

        return new ParseFailure(message, 0, int.MaxValue);
    }
    /// <summary>
    /// Shifts the range by offset. An open end of int.MaxValue stays unshifted so it cannot
    /// overflow.
    /// </summary>
    public static ParseFailure operator +(ParseFailure failure, int offset) => new(failure.Message, failure.From + offset, failure.To == int.MaxValue ? int.MaxValue : failure.To + offset);

    public string Message { get; }
    public int From { get; }
    public int To { get; }

    public override string ToString()
    {
        if (From == 0 && To == int.MaxValue)
        {
            return Message;
        }
        else if (From == To)
        {
            return $"{Message} ({From})";
        }
            
        return $"{Message} ({From}, {To})";
    }
}
