/*
 * Exception carrying a short user-facing Text alongside the longer info, which becomes the base
 * Exception.Message. Blank text is replaced by "Solution Error", and any other text is trimmed.
 */
using System;

namespace Grasshopper2.Doc
{
    public sealed class MessageException : Exception
    {
        public MessageException(string text, string info, Exception inner = null)
            : base(info, inner)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                Text = "Solution Error";
            }
            else
            {
                Text = text.Trim();
            }
        }

        public string Text
        {
            get;
        }
    }
}
