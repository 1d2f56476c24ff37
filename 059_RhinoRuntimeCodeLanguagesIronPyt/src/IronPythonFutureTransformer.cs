using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
    /// <summary>
    /// Allows to add "from __future__ import print_function" to scripts which 
    /// uses ExclusiveStreams execution mode.
    /// </summary>
    public class IronPythonFutureTransformer : TextTransformer
    {
        /// <summary>
        /// Future python statement to be added on code transform call.
        /// </summary>
        public const string IRONPY_FUTURE_PRINT = "from __future__ import print_function;\n";

        /// <summary>
        /// Prepends the future print statement to the code text when running with exclusive streams.
        /// </summary>
        /// <param name="context">Context of the build</param>
        /// <param name="code">Code object to transform</param>
        /// <param name="text">Full code text</param>
        /// <param name="transformedText">Transformed code text</param>
        /// <returns>True if there's any transformation, otherwise False</returns>
        public override bool Transform(BuildContext context, ICode code, string text, out string transformedText)
        {
            // The output text is null whenever false is returned.
            transformedText = null;

            // if execution stage is ExclusiveStreams
            if ((context as RunContext)?.ExclusiveStreams ?? false)
            {
                // The prepended statement adds one line, so script line 1 becomes line 2. The
                // converter shifts reported positions back by one, keeping errors aligned with the
                // user's text.
                transformedText = IRONPY_FUTURE_PRINT + text;
                PositionConverter = new TextLineShiftConverter(-1);
                return true;
            }

            return false;
        }
    }
}
