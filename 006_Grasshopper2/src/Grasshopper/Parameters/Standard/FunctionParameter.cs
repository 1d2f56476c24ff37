/*
 * Declares a parameter for univariate functions of the form f(x)=y. Beyond forwarding constructors
 * and an icon, it turns typed text into a Function. The text goes through the shared value
 * interpreter with the function parser requested, and it is accepted only when that interpreter
 * reports the function parser as the one that produced the result.
 */
using Grasshopper.Extensions;
using Grasshopper.Preview;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.Parameters.Special;
using Grasshopper.Types.Functions;
using Grasshopper.UI.Icon;
using Grasshopper.UI;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Specific instance of a Grasshopper Goo Parameter to handle
    /// data of type Function.
    /// </summary>
    [IoId("00000000-BE60-4B67-81F4-BA26E9161519")]
    public class FunctionParameter : Parameter<Function>
    {
        /// <summary>
        /// Default constructor: places the parameter under Params/Numeric at Obscure rank.
        /// </summary>
        public FunctionParameter()
            : base(new Nomen("Function", "Mathematical Function. A univariate function of the form f(x)=y.", "Params", "Numeric", 2, Rank.Obscure))
        { }

        /// <summary>
        /// Access defaults to tree access.
        /// </summary>
        public FunctionParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        { }

        public FunctionParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        { }

        /// <summary>
        /// Loading constructor; the base restores all data.
        /// </summary>
        public FunctionParameter(IReader reader)
            : base(reader)
        { }

        protected override IIcon IconInternal
        {
            get { return StandardIcons.Parameters.Function(); }
        }

        /// <summary>
        /// Called with user-typed text; returning false leaves the text unaccepted as a Function.
        /// </summary>
        protected override bool TryParseTypedValue(string text, out Function value)
        {
            // Interpret reports which parser produced obj; only a match with Parser.Functions
            // makes the cast below valid.
            if (ValueObject.Interpret(text, Parser.Functions, out var obj) == Parser.Functions)
            {
                // The cast relies on the parser check above; no other result type reaches it.
                value = (Function)obj;
                return true;
            }
          
          // On any other interpreter result, the out value is cleared and false is returned.
          value = null;
          return false;
        }
    }
}
