using System;
using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.GH.Context.Transformers
{
    /// <summary>
    /// Rewrites a GH C# ScriptInstance when the cursor is hovering it inside the Editor.
    /// </summary>
    /// <remarks>
    /// Used to propagate its base type in the background parse.
    /// </remarks>
    public sealed class ScriptInstanceSupportTransformer_CSharp : ISupportTextTransformer
    {
        private readonly Regex _instanceMatcher;
        private readonly string _instanceBase;

        /// <summary>
        /// Create a new Text Transformer.
        /// </summary>
        /// <param name="instanceMatcher">The script matcher for the current language.</param>
        /// <param name="instanceBase">The script base type for the current language.</param>
        public ScriptInstanceSupportTransformer_CSharp(Regex instanceMatcher, string instanceBase)
        {
            _instanceMatcher = instanceMatcher
              ?? throw new ArgumentNullException(nameof(instanceMatcher));
            _instanceBase = instanceBase
              ?? throw new ArgumentNullException(nameof(instanceBase));
        }

        /// <summary>
        /// Transform a C# script text for Grasshopper.
        /// </summary>
        /// <param name="text">The text to transform.</param>
        /// <param name="position">The position for the transformation context.</param>
        /// <param name="xformedText">The transformed text for execution.</param>
        /// <param name="xformedPosition">The new position for the text editor context.</param>
        /// <returns></returns>
        public bool Transform(string text, int position, out string xformedText, out int xformedPosition)
        {
            xformedText = null;
            xformedPosition = 0;

            var match = _instanceMatcher.Match(text);
            if (match.Success)
            {
                // Every match in the text is replaced, but the position shift is measured from the
                // first match only.
                xformedText = _instanceMatcher.Replace(text, "$1: " + _instanceBase);
                // A cursor after the declaration moves by the total change in length; a cursor at
                // or before the match start stays where it is.
                if (position > match.Index)
                {
                    // Example: replacing "(object)" with ": Base" changes the length by -2, so
                    // cursor 100 becomes 98.
                    xformedPosition = position + (xformedText.Length - text.Length);
                }
                else
                {
                    xformedPosition = position;
                }
                return true;
            }

            return false;
        }


        /// <summary>
        /// Transform a C# script text for Grasshopper.
        /// </summary>
        /// <param name="code">The code whose text is to be transformed.</param>
        /// <param name="text">The text to transform.</param>
        /// <param name="position">The position for the transformation context.</param>
        /// <param name="xformedText">The transformed text for execution.</param>
        /// <param name="xformedPosition">The new position for the text editor context.</param>
        /// <returns></returns>
        public bool Transform(ICode code, string text, int position, out string xformedText, out int xformedPosition)
        {
            return Transform(text, position, out xformedText, out xformedPosition);
        }
    }
}
