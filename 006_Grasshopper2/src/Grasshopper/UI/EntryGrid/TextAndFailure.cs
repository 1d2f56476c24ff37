/*
 * Pairs display text with an optional parse failure, and the generic subclass adds the parsed
 * data; the text is never null, because a null text becomes empty.
 */
using Grasshopper.Types.Assistant;
#nullable enable
namespace Grasshopper.UI.EntryGrid
{
    public class TextAndFailure
    {
        public TextAndFailure(string text, ParseFailure? failure)
        {
            Text = text ?? string.Empty;
            Failure = failure;
        }
        public string Text { get; }
        public ParseFailure? Failure { get; }
    }

    public sealed class TextAndFailureAndData<T> : TextAndFailure
    {
        public TextAndFailureAndData(T data, string text, ParseFailure? failure) : base(text, failure) => Data = data;

        public T Data { get; }
    }
}
