/*
 * Evaluates a compiled Expression in x plus any number of extra named parameters. Each parameter
 * is driven by its own Function of the same x. The constructor turns the expression's undeclared
 * names, minus "x", into the parameter list and pairs each name with a referent function. Y builds
 * a resolver from x and the referent values, evaluates, and maps the result type to a double.
 * ExpressionFunctionUi keeps its own copy of the expression and lets the user edit its source.
 * After an edit it rebuilds the scalar arguments and keeps the settings of any parameter whose
 * name survives. CreateFromArguments then constructs a new ExpressionFunction from the argument
 * names.
 */
using Eto.Forms;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-7cab-4a56-832a-dd827c5db3df")]
    public sealed class ExpressionFunction : FunctionWithCaching
    {
        /// <summary>
        /// The two arrays are parallel: _referents[i] supplies the value of _parameters[i], and Y
        /// relies on both having the same length.
        /// </summary>
        internal readonly string[] _parameters;
        internal readonly Function[] _referents;
        private Expression _expression;

        internal static readonly Nomen _name = new Nomen(
            "Expression",
            "An evaluated expression.",
            "Functions", "Piecewise",
            5, Rank.Obscure);

        public ExpressionFunction() : this(Expression.Identity) { }

        /// <summary>
        /// Referents are matched to parameters by name, so their order in the argument list does
        /// not matter. Names that match no parameter are ignored.
        /// </summary>
        public ExpressionFunction(Expression expression, params (string, Function)[] referents) : base(_name)
        {
            _expression = expression;
            // A null expression yields no parameters. The Expression property later substitutes
            // Identity.
            if (expression == null)
                _parameters = new string[0];
            else
                _parameters = expression.Undeclareds.ToArray().RemoveAll("x");
            _referents = new Function[_parameters.Length];
            for (int i = 0; i < _parameters.Length; i++)
            {
                for (int j = 0; j < referents.Length; j++)
                {
                    // Names are compared by ordinal, so they are case-sensitive. With duplicate
                    // names, the first match wins because of the break.
                    if (string.Equals(_parameters[i], referents[j].Item1, System.StringComparison.Ordinal))
                    {
                        _referents[i] = referents[j].Item2;
                        break;
                    }
                }

                // A parameter without a matching referent is filled from 0.0 through an implicit
                // conversion to Function, so Y never meets a null entry.
                if (_referents[i] == null)
                    _referents[i] = 0.0;
            }
        }

        /// <summary>
        /// The archive may lack any of the three entries, because Store skips null or empty values.
        /// Missing arrays become empty arrays.
        /// </summary>
        public ExpressionFunction(IReader reader) : base(_name)
        {
            _expression = reader.Storable<Expression>("_expression");

            _parameters = reader.StringArray("_parameters");
            if (_parameters == null) _parameters = new string[0];

            _referents = reader.StorableArray<Function>("_referents");
            if (_referents == null) _referents = new Function[0];
        }

        /// <inheritdoc/>
        public override void Store(IWriter writer)
        {
            if (_expression != null)
                writer.Storable("_expression", _expression);

            if (!_parameters.IsNullOrEmpty())
                writer.StringArray("_parameters", _parameters);

            if (!_referents.IsNullOrEmpty())
                writer.StorableArray("_referents", _referents);
        }

        public override FunctionUi Ui => new ExpressionFunctionUi(this);

        /// <summary>
        /// Shows the user's source text when there is any, otherwise the base notation.
        /// </summary>
        public override string Notation => string.IsNullOrWhiteSpace(Expression.UserCode) ? base.Notation : Expression.UserCode;

        /// <summary>
        /// Lazily replaces a null expression with Identity and keeps it in the field.
        /// </summary>
        public Expression Expression => _expression ?? (_expression = Expression.Identity);

        public override double Y(double x)
        {
            // The resolver is rebuilt for every x. Append's result is reassigned, so each step
            // adds one more name.
            Resolver resolver = Resolver.Empty.Append("x", x);

            for (int i = 0; i < _parameters.Length; i++)
            {
                // Each referent is evaluated at the same x as the expression itself.
                resolver = resolver.Append(_parameters[i], _referents[i].Y(x));
            }

            // The property never returns null, so a null result here can only come from Evaluate.
            object evaluated = Expression?.Evaluate(resolver);

            if (evaluated == null)
                return double.NaN;

            if (evaluated is double dbl)
                return dbl;

            if (evaluated is int integer)
                return integer;

            // Booleans map to 1 for true and 0 for false.
            if (evaluated is bool boolean)
                return boolean ? 1 : 0;

            if (evaluated is BigInteger bigInteger)
            {
                // BigInteger values inside the int range go through int. Larger ones are converted
                // straight to double, which may lose precision.
                if (bigInteger >= int.MinValue && bigInteger <= int.MaxValue)
                    return (int) bigInteger;
                return (double) bigInteger;
            }

            // Only the real part of a complex result is kept; the imaginary part is discarded.
            if (evaluated is Complex complex)
                return complex.Real;

            // Any other result type gives NaN.
            return double.NaN;
        }
    }

    [IoId("00000000-ee1d-4ab8-acd4-3970f826ca20")]
    sealed class ExpressionFunctionUi : FunctionUi<ExpressionFunction>
    {
        /// <summary>
        /// The UI's own expression is what CreateFromArguments compiles into the new function. It
        /// is stored under the key "Expression", separately from the function's archive keys.
        /// </summary>
        private Expression _expression;

        public ExpressionFunctionUi(ExpressionFunction function) :
            base(function, UI.Icon.AbstractIcon.FromResource(typeof(ExpressionFunction)))
        {
            _expression = function.Expression;
            // Adds one referent argument per parameter, in parameter order, bound to the current
            // referent function.
            for (int i = 0; i < function._parameters.Length; i++)
                Arguments.AddReferent(i, i - 1, new Nomen(function._parameters[i], "Expression parameter"), UiNumber.Standard(-10, 10, 0, 2), function._referents[i]);
        }

        public ExpressionFunctionUi(IReader reader) : base(reader)
        {
            _expression = reader.Storable<Expression>("Expression");
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("Expression", _expression);
        }

        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            menu.AddItem(Cmd.Create("Edit…", "Edit this expression.", EditHandler));
            base.PopulateMenu(menu, coordinate, parameter);
        }

        private void EditHandler(object sender, System.EventArgs e)
        {
            // A cancelled dialog leaves the expression and arguments untouched.
            if (!Dialogs.ShowEditBox("Expression Function", "Edit the expression. Original: " + _expression.UserCode, _expression.UserCode, true, out string result))
                return;

            Expression newExp = Expression.TryCreate(result, out string error);
            // A compile failure writes the error and the rejected source to the Rhino command
            // line, then returns before any argument is cleared.
            if (newExp == null)
            {
                RhinoApp.WriteLine("Expression could not be compiled:");
                RhinoApp.WriteLine(error);
                RhinoApp.WriteLine("--------------------");
                RhinoApp.WriteLine(result);
                RhinoApp.WriteLine("--------------------");
                return;
            }

            // The HashSet drops duplicate names. Removing "x" keeps the variable itself from
            // becoming a parameter.
            var paramSet = new System.Collections.Generic.HashSet<string>(newExp.Undeclareds);
            paramSet.Remove("x");
            // Takes a snapshot of the old scalars before Clear, so their names, numbers and
            // references can be copied across.
            var oldParams = Arguments.AllScalars.ToArray();

            Arguments.Clear();

            int i = -1;
            foreach (string str in paramSet)
            {
                i++;
                bool match = false;
                foreach (ScalarArgument old in oldParams)
                {
                    if (string.Equals(old.Nomen.Name, str, System.StringComparison.Ordinal))
                    {
                        // A surviving parameter keeps its old Nomen and number settings, and is
                        // rebound to its old referent when it had one.
                        ScalarArgument param = Arguments.AddScalar(i, i - 1, old.Nomen, old.Number);
                        if (old.IsReferenced)
                            param.TryAssignValue(old.Referent, old.ReferentId);
                        match = true;
                        break;
                    }
                }

                // A new name gets a default number argument.
                if (!match)
                {
                    Arguments.AddScalar(
                        i, i - 1, new Nomen(str, "Expression parameter"),
                        UiNumber.Standard(-10, 10, 0, 2));
                }
            }

            // The expression is replaced only after the arguments match it, and only then is the
            // change announced.
            _expression = newExp;

            OnFunctionChanged();
        }

        protected override ExpressionFunction CreateFromArguments()
        {
            var list = new List<(string, Function)>();
            foreach (ScalarArgument arg in Arguments.AllScalars)
            {
                // Each argument name becomes the key the constructor uses to match that parameter.
                list.Add((arg.Nomen.Name, arg.ToFunction()));
            }
            return new ExpressionFunction(_expression, list.ToArray());
        }
    }
}
