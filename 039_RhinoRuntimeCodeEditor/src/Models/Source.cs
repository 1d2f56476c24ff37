/*
 * Wraps an ICode as source code and takes its inputs and outputs. TryCreate reports a construction
 * failure as false instead of an exception, and equality requires the same Id, title and text.
 */
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Models
{
    /// <summary>
    /// Represents a source code file containing programmable data
    /// </summary>
    public class Source : SourceCode
    {
        #region Try Create

        /// <summary>
        /// Any exception from the constructor is swallowed, leaving source null, and the method
        /// returns false.
        /// </summary>
        public static bool TryCreate(ICode code, out Source source)
        {
            source = null;
            try
            {
                source = new Source(code);
                return true;
            }
            catch { }
            return false;
        }

        #endregion

        #region CTOR

        protected Source(ICode code) : base(code)
        {
            Inputs = code.Inputs;
            Outputs = code.Outputs;
        }

        #endregion

        /// <summary>
        /// A null argument or a different Id returns false before titles and texts are compared.
        /// </summary>
        public override bool Equals(ICode other)
        {
            if (other is null) { return false; }
            if (Id != other.Id) { return false; }
            return this.EqualsTitle(other) && this.EqualsText(other);
        }
    }
}
