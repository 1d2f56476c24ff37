/*
 * Pairs entered text with the ParseFailure it produced, which is stored as given and may be null.
 * The generic subclass also carries the parsed data, and null text is stored as an empty string.
 */
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.UI.EntryGrid;

public class TextAndFailure
{
    public TextAndFailure(string text, ParseFailure failure)
    {
        Text = text ?? string.Empty;
        Failure = failure;
    }

    public string Text { get; }
    public ParseFailure Failure { get; }
}

public sealed class TextAndFailureAndData<T> : TextAndFailure
{
    public TextAndFailureAndData(T data, string text, ParseFailure failure) : base(text, failure)
    {
        Data = data;
    }
    
    public T Data { get; }
}
