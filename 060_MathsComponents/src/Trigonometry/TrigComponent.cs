/*
 * Applies one of twelve circular or hyperbolic trig functions, chosen by name, to a single numeric
 * input that may be an integer, decimal, angle or complex number. The Function setter is where the
 * choice changes: it normalises the name, picks matching real and complex delegates, updates the
 * displayed name and stores the choice in CustomValues, from which the archive constructor
 * restores it. A default-constructed component gets its function when it first joins a document.
 * The input panel offers twelve coloured toggles that set Function and restart the solution.
 * Tooltips are painted by the FxBundle function matching the name, and the attributes class
 * reloads the icon whenever the function name changes.
 */
using Eto.Drawing;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;

using GrasshopperIO;

using System.Numerics;
using System;

using G2 = Grasshopper2;

namespace MathsComponents.Trigonometry
{
    /// <summary>
    /// Provides trigonometric functions that can be applied to an angle.
    /// </summary>
    [IoId("00000000-23eb-4169-9bd8-53a383b66b8b")]
    [G2::Author("ObleDor")]
    public sealed class TrigComponent : G2::Components.Component, ICustomTooltipPainter
    {
        #region Overret Members
        /// <summary>
        /// Canonical capitalised name of the current function; it stays null until the Function
        /// setter first matches a name.
        /// </summary>
        private string _functionName;
        /// <summary>
        /// Chosen together with _functionName by the Function setter. Process calls the real
        /// delegate for integer, decimal and angle inputs and the complex one for complex inputs.
        /// </summary>
        private Func<double, double> _functionReal;
        private Func<Complex, Complex> _functionCmpx;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrigComponent"/> class.
        /// </summary>
        public TrigComponent() : base(new Nomen("Trig", "Apply one of the standard trigonometric functions to an angle or a complex number.",
            "Maths", "Trig",
            20, (Rank)43, null))
            => DocumentChanged += DocumentChangedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrigComponent"/> class.
        /// </summary>
        /// <param name="function">The <see cref="Function"/> to be used by default.</param>
        public TrigComponent(string function) : this()
        {
            // Setting through the property fills the delegates and stores the name; the icon is
            // then set from the same name.
            Function = function;
            ModifyIcon(TrigComponentAttributes.ResolveIcon(function), true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrigComponent"/> class.
        /// </summary>
        /// <param name="reader">An object with archive import capabilities.</param>
        public TrigComponent(IReader reader) : base(reader)
            => Function = CustomValues.Get("Function", "cos");

        /// <summary>
        /// Runs on the first move into a document, then unsubscribes itself. A component with no
        /// function yet gets the default Cos here, so its delegates exist before Process runs.
        /// </summary>
        private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
        {
            if (e.NewDocument is not null)
            {
                DocumentChanged -= DocumentChangedHandler;
                // Components built from a name or an archive already have _functionName set, so
                // they keep their choice.
                if (string.IsNullOrEmpty(_functionName))
                    Function = "Cos"; // Run first-run code.
            }
        }

        /// <inheritdoc/>
        protected override void AddInputs(G2::Components.InputAdder inputs)
        {
            // MustExist together with the 0° default keeps a value present, and the All filter
            // lets every numeric kind, complex numbers included, reach Process.
            var angle = inputs.AddNumeric("Angle", "φ", "Angle argument for the selected trig function.", G2::Parameters.Access.Item, G2::Parameters.Requirement.MustExist);
            angle.ExoticFilter = G2::Parameters.Standard.NumericFilter.All;
            angle.Set(G2::Types.Numeric.Angle.FromDegrees(0));
        }

        /// <inheritdoc/>
        protected override void AddOutputs(G2::Components.OutputAdder outputs)
            => outputs.AddNumeric("Ratio", "r", "Result of the selected trig function.", G2::Parameters.Access.Item).ExoticFilter = G2::Parameters.Standard.NumericFilter.Complex;

        /// <inheritdoc/>
        protected override IAttributes CreateAttributes()
            => new TrigComponentAttributes(this);

        /// <inheritdoc/>
        public override void AppendToInputPanel(InputPanel panel)
        {
            // Set up the default input panels
            AppendUserNameInput(panel);
            AppendStateInput(panel, true, false);

            // Add the more complex input widgets
            AppendFunctionInput(panel);
            AppendMetaMixingInput(panel);
        }

        /// <summary>
        /// Builds four toolbar rows of three radio toggles, one toggle per supported function, and
        /// keeps a single toggle on across all rows.
        /// </summary>
        private void AppendFunctionInput(InputPanel panel)
        {
            using (panel.BeginCategory("Function"))
            {
                // Iterate over colours first for convenience
                Color[] colours = [
                    OpenColor.Cyan6, OpenColor.Cyan6, OpenColor.Cyan6,
                    OpenColor.Yellow8, OpenColor.Yellow8, OpenColor.Yellow8,
                    OpenColor.Pink6, OpenColor.Pink6, OpenColor.Pink6,
                    OpenColor.Teal7, OpenColor.Teal7, OpenColor.Teal7];

                // colours is indexed in the same order as options below: cyan for Sin/Cos/Tan,
                // yellow for their reciprocals, pink for the hyperbolic trio and teal for the
                // hyperbolic reciprocals.
                var bar0 = panel.AddBar(false);
                var bar1 = panel.AddBar(false);
                var bar2 = panel.AddBar(false);
                var bar3 = panel.AddBar(false);
                // All rows share one tooltip handler, which looks up a painter by the hovered
                // toggle's name.
                bar0.TooltipDetails += OnBarTooltipDetails;
                bar1.TooltipDetails += OnBarTooltipDetails;
                bar2.TooltipDetails += OnBarTooltipDetails;
                bar3.TooltipDetails += OnBarTooltipDetails;

                var bars = new[] { bar0, bar1, bar2, bar3 };
                // Declared empty first so changeFunc can capture it; the toggle callbacks only run
                // after it has been reassigned to the full twelve-element array.
                RadioToggle[] options = [];

                // For the toggle whose name matches (ignoring case), sets Function, expires the
                // component and starts a new solution. Every other toggle is switched off,
                // including those on other rows, and then all four rows are repainted.
                void changeFunc(string name)
                {
                    foreach (var option in options)
                    {
                        if (string.Equals(option.Nomen.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            Function = name;
                            Expire();
                            Document?.Solution.Start();
                        }
                        else
                            option.SetState(false);
                    }

                    foreach (var bar in bars)
                        bar.Invalidate();
                }

                // For example, desc("Sin", "sine") yields "Sin//Compute the sine of an angle or
                // complex number.".
                static string desc(string name, string func)
                    => name + "//" + "Compute the _ of an angle or complex number.".Replace("_", func);

                // Create the toolbar buttons
                options = [
                    bar0.AddRadioToggle(null, desc("Sin", "sine"), Function == "Sin", s => { if (s) changeFunc("Sin"); }),
                    bar0.AddRadioToggle(null, desc("Cos", "cosine"), Function == "Cos", s => { if (s) changeFunc("Cos"); }),
                    bar0.AddRadioToggle(null, desc("Tan", "tangent"), Function == "Tan", s => { if (s) changeFunc("Tan"); }),

                    bar1.AddRadioToggle(null, desc("Sec", "secant"), Function == "Sec", s => { if (s) changeFunc("Sec"); }),
                    bar1.AddRadioToggle(null, desc("Csc", "cosecant"), Function == "Csc", s => { if (s) changeFunc("Csc"); }),
                    bar1.AddRadioToggle(null, desc("Cot", "cotangent"), Function == "Cot", s => { if (s) changeFunc("Cot"); }),

                    bar2.AddRadioToggle(null, desc("Sinh", "hyperbolic sine"), Function == "Sinh", s => { if (s) changeFunc("Sinh"); }),
                    bar2.AddRadioToggle(null, desc("Cosh", "hyperbolic cosine"), Function == "Cosh", s => { if (s) changeFunc("Cosh"); }),
                    bar2.AddRadioToggle(null, desc("Tanh", "hyperbolic tangent"), Function == "Tanh", s => { if (s) changeFunc("Tanh"); }),

                    bar3.AddRadioToggle(null, desc("Sech", "hyperbolic secant"), Function == "Sech", s => { if (s) changeFunc("Sech"); }),
                    bar3.AddRadioToggle(null, desc("Csch", "hyperbolic cosecant"), Function == "Csch", s => { if (s) changeFunc("Csch"); }),
                    bar3.AddRadioToggle(null, desc("Coth", "hyperbolic cotangent"), Function == "Coth", s => { if (s) changeFunc("Coth"); }),
                ];

                // Colorful panel toggles
                for (int i = 0; i < options.Length; i++)
                    options[i].OnColour = colours[i];
            }
        }

        /// <inheritdoc/>
        Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter
        {
            // Painter for the component's own tooltip, built from the current Function; it is null
            // when FxBundle has no standard function by that name.
            get
            {
                var fx = FxBundle.CreateStandardFunction(Function);
                if (fx is not null)
                    return fx.Draw;
                return null;
            }
        }
        #endregion

        #region Function properties
        /// <summary>
        /// Gets or sets the function to compute for <see cref="System.Numerics.Complex"/>-like numeric types.
        /// This is one of the supported names: Sin, Cos, Tan, Sec, Csc, Cot, Sinh, Cosh, Tanh, Sech, Csch, Coth,
        /// or lower-case variations: sin, cos, tan, sec, csc, cot, sinh, cosh, tanh, sech, csch, coth.
        /// </summary>
        public string Function
        {
            // Falls back to "cos" only until a setter call has matched a name.
            get => _functionName ?? "cos";
            set
            {
                // Null is treated as Cos. A name equal to the current one, ignoring case, returns
                // early, so the name, info and CustomValues are not updated.
                value ??= "Cos";
                if (string.Equals(_functionName, value, StringComparison.OrdinalIgnoreCase))
                    return;

                // Matching ignores case, but the stored name is the capitalised form: both "SINH"
                // and "sinh" store "Sinh" with the full name "Hyperbolic Sine".
                switch (value.ToLowerInvariant())
                {
                    case "sin":
                        _functionName = "Sin";
                        FunctionFullName = "Sine";
                        _functionReal = G2::Maths.Sin;
                        _functionCmpx = G2::Maths.Sin;
                        break;
                    case "cos":
                        _functionName = "Cos";
                        FunctionFullName = "Cosine";
                        _functionReal = G2.Maths.Cos;
                        _functionCmpx = G2.Maths.Cos;
                        break;
                    case "tan":
                        _functionName = "Tan";
                        FunctionFullName = "Tangent";
                        _functionReal = G2.Maths.Tan;
                        _functionCmpx = G2.Maths.Tan;
                        break;
                    case "sec":
                        _functionName = "Sec";
                        FunctionFullName = "Secant";
                        _functionReal = G2.Maths.Sec;
                        _functionCmpx = G2.Maths.Sec;
                        break;
                    case "csc":
                        _functionName = "Csc";
                        FunctionFullName = "Cosecant";
                        _functionReal = G2::Maths.Csc;
                        _functionCmpx = G2::Maths.Csc;
                        break;
                    case "cot":
                        _functionName = "Cot";
                        FunctionFullName = "Cotangent";
                        _functionReal = G2.Maths.Cot;
                        _functionCmpx = G2.Maths.Cot;
                        break;
                    case "sinh":
                        _functionName = "Sinh";
                        FunctionFullName = "Hyperbolic Sine";
                        _functionReal = G2::Maths.Sinh;
                        _functionCmpx = G2::Maths.Sinh;
                        break;
                    case "cosh":
                        _functionName = "Cosh";
                        FunctionFullName = "Hyperbolic Cosine";
                        _functionReal = G2.Maths.Cosh;
                        _functionCmpx = G2.Maths.Cosh;
                        break;
                    case "tanh":
                        _functionName = "Tanh";
                        FunctionFullName = "Hyperbolic Tangent";
                        _functionReal = G2.Maths.Tanh;
                        _functionCmpx = G2.Maths.Tanh;
                        break;
                    case "sech":
                        _functionName = "Sech";
                        FunctionFullName = "Hyperbolic Secant";
                        _functionReal = G2::Maths.Sech;
                        _functionCmpx = G2::Maths.Sech;
                        break;
                    case "csch":
                        _functionName = "Csch";
                        FunctionFullName = "Hyperbolic Cosecant";
                        _functionReal = G2.Maths.Csch;
                        _functionCmpx = G2.Maths.Csch;
                        break;
                    case "coth":
                        _functionName = "Coth";
                        FunctionFullName = "Hyperbolic Cotangent";
                        _functionReal = G2::Maths.Coth;
                        _functionCmpx = G2::Maths.Coth;
                        break;
                }
                // The display name becomes the full name; for example, "Cosine" gets the info
                // "Apply the cosine function to an angle or complex number.". The canonical name
                // is then saved so the archive constructor can restore it.
                ModifyNameAndInfo(FunctionFullName, $"Apply the {FunctionFullName.ToLower()} function to an angle or complex number.");
                CustomValues.Set("Function", _functionName);
            }
        }

        /// <summary>
        /// Gets a description of the selected function.
        /// </summary>
        public string FunctionFullName { get; private set; }

        #endregion

        #region Solution behaviour
        /// <inheritdoc/>
        protected override void Process(G2.Components.IDataAccess access)
        {
            // When the item is missing, nothing is output.
            if (!access.GetItem(0, out object input))
                return; // ignore nulls
            int integer = default;
            double real = default;
            G2::Types.Numeric.Angle angle = default;
            Complex cmpx = default;
            BigInteger big = default;
            // Cast reports which kind of number the input is. Only the out value for that kind is
            // used below, and integer and big are never read.
            var kind = G2.Parameters.Standard.NumberLikeData.Cast(input, out integer, out real, out angle, out cmpx, out big);
            switch (kind)
            {
                // Integer and Decimal share one path, so an integer input is evaluated through the
                // real value.
                case G2::Parameters.Standard.NumberLikeType.Integer:
                case G2::Parameters.Standard.NumberLikeType.Decimal:
                    access.SetItem(0, _functionReal(real));
                    break;
                // Angles are evaluated in radians, so 90° is passed as about 1.5708.
                case G2::Parameters.Standard.NumberLikeType.Angle:
                    access.SetItem(0, _functionReal(angle.Radians));
                    break;
                case G2::Parameters.Standard.NumberLikeType.Complex:
                    access.SetItem(0, _functionCmpx(cmpx));
                    break;
                // Any other kind raises an error naming the input's type and leaves the output
                // empty.
                default: // Invalid data
                    access.AddError("Invalid data", $"The {FunctionFullName.ToLowerInvariant()} function doesn't handle data of type '{G2.Types.Naming.Format(input.GetType())}'.");
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Shared by all four toolbar rows. The hovered toggle's Nomen.Name selects the FxBundle
        /// function, and the painter is left as it was when none matches.
        /// </summary>
        internal static void OnBarTooltipDetails(object sender, ToolbarTooltipEventArgs e)
        {
            var fx = FxBundle.CreateStandardFunction(e.Item.Nomen.Name);
            if (fx is not null)
                e.Painter = fx.Draw;
        }
    }

    /// <summary>
    /// The attributes for <see cref="TrigComponent"/>.
    /// </summary>
    public sealed class TrigComponentAttributes : G2.Doc.Attributes.ComponentAttributes
    {
        /// <summary>
        /// Cache of the last icon and the function name it was resolved for, so the resource is
        /// looked up again only when Function changes.
        /// </summary>
        private IIcon _icon;
        private string _iconName;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrigComponentAttributes"/> class.
        /// </summary>
        /// <param name="owner"> The <see cref="TrigComponent"/> to assign the attributes to.</param>
        public TrigComponentAttributes(TrigComponent owner) : base(owner) { }

        /// <inheritdoc/>
        protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            var owner = (TrigComponent)Owner;
            // The comparison is ordinal, so a change of case alone also triggers a reload.
            if (!string.Equals(owner.Function, _iconName))
            {
                _iconName = owner.Function;
                _icon = ResolveIcon(_iconName);
            }

            var iconContext = new IconContext(context, ContentBox, shade.Apex);
            // A null icon from ResolveIcon is skipped, leaving the icon area empty.
            _icon?.Draw(iconContext);
        }

        /// <summary>
        /// Resolves the specified icon based on the function.
        /// </summary>
        /// <param name="func">The function to resolve an icon for.</param>
        public static IIcon ResolveIcon(string func) => AbstractIcon
            .FromResource(G2::Prose.ToWordCase(func), typeof(TrigComponent));
    }
}
