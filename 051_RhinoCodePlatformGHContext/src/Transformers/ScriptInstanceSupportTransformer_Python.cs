using System;
using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.GH.Context.Transformers
{
    /// <summary>
    /// Rewrites a GH Python ScriptInstance when the cursor is hovering it inside the Editor.
    /// </summary>
    /// <remarks>
    /// Used to propagate its base type in the background parse.
    /// </remarks>
    public sealed class ScriptInstanceSupportTransformer_Python : ISupportTextTransformer
    {
        private readonly Regex _instanceMatcher;
        private readonly string _instanceBase;
        private readonly string _instanceBaseRoot;

        /// <summary>
        /// Create a new Text Transformer.
        /// </summary>
        /// <param name="instanceMatcher">The script matcher for the current language.</param>
        /// <param name="instanceBase">The script base type for the current language.</param>
        public ScriptInstanceSupportTransformer_Python(Regex instanceMatcher, string instanceBase)
        {
            _instanceMatcher = instanceMatcher
              ?? throw new ArgumentNullException(nameof(instanceMatcher));

            _instanceBase = instanceBase
              ?? throw new ArgumentNullException(nameof(instanceBase));

            // Only the first dotted segment is imported, as in the runtime transformer.
            _instanceBaseRoot = _instanceBase.Split('.')[0];
        }

        /// <summary>
        /// Transform a Python script text for Grasshopper.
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
                // The import is placed on its own line right before the declaration, since a
                // class declaration cannot follow ";" on the same line in Python.
                xformedText = _instanceMatcher.Replace(text,
                  $"import {_instanceBaseRoot}\n$1({_instanceBase}):");

                // because top level position will not work
                var keywordCapture = match.Groups[0].Captures[0];
                var instanceIndex = keywordCapture.Index + keywordCapture.Value.Length;

                // ok because we need to compute #lines in this case
                if (position >= instanceIndex)
                {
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
        /// Transform a Python script text for Grasshopper.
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
