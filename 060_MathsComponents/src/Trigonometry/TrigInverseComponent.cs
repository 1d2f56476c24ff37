using System.Numerics;
using Grasshopper2.Types;
using Eto.Drawing;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
namespace MathsComponents.Trigonometry;

/// <summary>
/// Defines the inverse trigonometric component for Grasshopper,
/// supporting real and complex numbers and common inverse trigonometric functions.
/// </summary>
[IoId("00000000-8ba3-4e3c-91a0-0b2590d4bf51")]
[Author("ObleDor")]
public sealed class TrigInverseComponent : Component, ICustomTooltipPainter {

	/// <summary>
	/// Initializes a new instance of the <see cref="TrigInverseComponent"/> class.
	/// </summary>
    public TrigInverseComponent()
      : base(new Nomen("Trig Inverse", "Apply one of the standard inverse trigonometric functions to a real or a complex number.", "Maths", "Trig", 20, Rank.Obscure)) {
        // The default name is only filled in once the component lands in a document, so
        // construction alone leaves the function unset.
        DocumentChanged += DocumentChangedHandler;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TrigInverseComponent"/> class with a specified function.
    /// </summary>
    /// <param name="function">The initial inverse trigonometric function to use.</param>
    public TrigInverseComponent(string function) : this()
    {
        // Setting the function also renames the component and records the choice in its custom
        // values, so the icon is resolved after that.
        Function = function;
        ModifyIcon(TrigInverseComponentAttributes.ResolveIcon(function), true);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TrigInverseComponent"/> class from serialized data.
    /// </summary>
    /// <param name="reader">Reader used to deserialize the object.</param>
    public TrigInverseComponent(IReader reader) : base(reader)
    {
        // A stored lowercase name is accepted because the setter matches names case-insensitively
        // and rewrites them in their capitalised form.
        Function = CustomValues.Get("Function", "acos");
    }

    /// <summary>
    /// Runs on the first attach to a document and then unsubscribes itself, so later document moves
    /// never reset a chosen function.
    /// </summary>
    private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
    {
        if (e.NewDocument is not null)
        {
            DocumentChanged -= DocumentChangedHandler;
            // A component restored from a file or built with an explicit function already has a
            // name here, and that name is kept.
            if (string.IsNullOrEmpty(_functionName))
            {
                Function = "Acos";
            }
        }
    }

    /// <summary>
    /// Adds the input parameters for the component.
    /// </summary>
    /// <param name="inputs">Input manager used to add parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
        var pNumbers = inputs.AddNumeric("Number", "x", "Numeric argument for the selected inverse trig function.", Access.Item);
        // Complex values are admitted on input so the complex overload of the chosen function can
        // be used.
        pNumbers.ExoticFilter = NumericFilter.Complex;
        // Zero is the default argument, which stays inside the real domain of most of the listed
        // functions.
        pNumbers.Set(new double[] { 0 });
    }

    /// <summary>
    /// Adds the output parameters for the component.
    /// </summary>
    /// <param name="outputs">Output manager used to add parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
        // The output filter allows both angles and complex values, since real input yields an
        // angle and complex input yields a complex number.
        outputs.AddNumeric("Angle", "φ", "Angular or complex value of the inverse trigonometric function.", Access.Item).ExoticFilter = NumericFilter.All;
    }

    /// <summary>
    /// Creates custom attributes for the component, including configuring
    /// an icon-based presentation on the canvas.
    /// </summary>
    /// <returns>
    /// Returns an instance of <see cref="TrigInverseComponentAttributes"/> specific to this component.
    /// </returns>
    protected override IAttributes CreateAttributes()
    {
        return new TrigInverseComponentAttributes(this);
    }


    /// <summary>
    /// Appends custom input fields to the component’s input panel, enabling users
    /// to specify which inverse trigonometric function to use.
    /// </summary>
    /// <param name="panel">The input panel to which the custom fields are appended.</param>
    public override void AppendToInputPanel(InputPanel panel)
    {
        AppendUserNameInput(panel);
        AppendStateInput(panel, enabledState: true, displayState: false);
        AppendFunctionInput(panel);
        AppendMetaMixingInput(panel);
    }


    private void AppendFunctionInput(InputPanel panel)
    {
        using var cat = panel.BeginCategory("Function");

        var bar0 = panel.AddBar(false);
        var bar1 = panel.AddBar(false);
        var bar2 = panel.AddBar(false);
        var bar3 = panel.AddBar(false);

        // Each bar shows a drawn graph of the hovered function as its tooltip instead of plain
        // text.
        bar0.TooltipDetails += bb;
        bar1.TooltipDetails += bb;
        bar2.TooltipDetails += bb;
        bar3.TooltipDetails += bb;

        // The array starts empty because the selection handler below captures it before the
        // toggles that call it exist.
        RadioToggle[] options = [];
        const string info = "Compute the _ of a real or complex number.";

        // Acts as a radio group: the matching toggle sets the function and restarts the solution,
        // and every other toggle is switched off.
        void SelectFunction(string name)
        {
            foreach (var opt in options)
            {
                // Toggle names are compared without regard to case, matching the way the setter
                // compares function names.
                if (string.Equals(opt.Nomen.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    Function = name;
                    Expire();
                    Document?.Solution.Start();
                }
                else
                    opt.SetState(false);
            }
            // Every bar is redrawn because the toggle switched off may sit on a different bar from
            // the one just chosen.
            bar0.Invalidate();
            bar1.Invalidate();
            bar2.Invalidate();
            bar3.Invalidate();
        }

        // The order of this array must match the colour table below, since colours are assigned by
        // index.
        options =
        [
          bar0.AddRadioToggle(null, "Asin//" + info.Replace("_", "inverse sine"),      Function == "Asin",   v => { if (v) SelectFunction("Asin"); }),
          bar0.AddRadioToggle(null, "Acos//" + info.Replace("_", "inverse cosine"),    Function == "Acos",   v => { if (v) SelectFunction("Acos"); }),
          bar0.AddRadioToggle(null, "Atan//" + info.Replace("_", "inverse tangent"),   Function == "Atan",   v => { if (v) SelectFunction("Atan"); }),
          bar1.AddRadioToggle(null, "Asec//" + info.Replace("_", "inverse secant"),     Function == "Asec",   v => { if (v) SelectFunction("Asec"); }),
          bar1.AddRadioToggle(null, "Acsc//" + info.Replace("_", "inverse cosecant"),  Function == "Acsc",   v => { if (v) SelectFunction("Acsc"); }),
          bar1.AddRadioToggle(null, "Acot//" + info.Replace("_", "inverse cotangent"),  Function == "Acot",   v => { if (v) SelectFunction("Acot"); }),
          bar2.AddRadioToggle(null, "Asinh//" + info.Replace("_", "inverse hyperbolic sine"), Function == "Asinh", v => { if (v) SelectFunction("Asinh"); }),
          bar2.AddRadioToggle(null, "Acosh//" + info.Replace("_", "inverse hyperbolic cosine"), Function == "Acosh", v => { if (v) SelectFunction("Acosh"); }),
          bar2.AddRadioToggle(null, "Atanh//" + info.Replace("_", "inverse hyperbolic tangent"),   Function == "Atanh", v => { if (v) SelectFunction("Atanh"); }),
          bar3.AddRadioToggle(null, "Asech//" + info.Replace("_", "inverse hyperbolic secant"),  Function == "Asech", v => { if (v) SelectFunction("Asech"); }),
          bar3.AddRadioToggle(null, "Acsch//" + info.Replace("_", "inverse hyperbolic cosecant"), Function == "Acsch", v => { if (v) SelectFunction("Acsch"); }),
          bar3.AddRadioToggle(null, "Acoth//" + info.Replace("_", "inverse hyperbolic cotangent"), Function == "Acoth", v => { if (v) SelectFunction("Acoth"); }),
        ];

        // Each group of three shares one colour: plain, reciprocal, hyperbolic and reciprocal
        // hyperbolic functions.
        var cols = new Eto.Drawing.Color[] {
          OpenColor.Cyan6,   OpenColor.Cyan6,  OpenColor.Cyan6,   // Asin, Acos, Atan
          OpenColor.Yellow8, OpenColor.Yellow8, OpenColor.Yellow8, // Asec, Acsc, Acot
          OpenColor.Pink6,   OpenColor.Pink6,   OpenColor.Pink6,   // Asinh, Acosh, Atanh
          OpenColor.Teal7,   OpenColor.Teal7,   OpenColor.Teal7    // Asech, Acsch, Acoth
        };

        for (int i = 0; i < options.Length; i++)
        {
            options[i].OnColour = cols[i];
        }
    }

    /// <summary>
    /// The tooltip painter is looked up by the hovered toggle's name, and no painter is assigned
    /// when none exists for that name.
    /// </summary>
    internal static void bb(object sender, ToolbarTooltipEventArgs e)
    {
        var tx = FxBundle.CreateStandardFunction(e.Item.Nomen.Name);
        if (tx is not null)
            e.Painter = tx.Draw;
    }

    Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter
    {
        get
        {
            // The component tooltip draws the current function in the same way the panel toggles
            // do.
            var tx = FxBundle.CreateStandardFunction(Function);
            if (tx is not null)
                return tx.Draw;
            return null;
        }
    }

    private string _functionName;
    private Func<double, double> _functionReal;
    private Func<Complex, Complex> _functionCmpx;

    /// <summary>
    /// Gets or sets the inverse trigonometric function to use. Supported functions include:
    /// - Arcsine
    /// - Arccosine
    /// - Arctangent
    /// - Arcsecant
    /// - Arccosecant
    /// - Arccotangent
    /// - Hyperbolic arcsine
    /// - Hyperbolic arccosine
    /// - Hyperbolic arctangent
    /// - Hyperbolic arcsecant
    /// - Hyperbolic arccosecant
    /// - Hyperbolic arccotangent.
    /// </summary>
    public string Function
    {
        get { return _functionName; }
        set
        {
            // Null falls back to arccosine, the same default used when a component is read from a
            // file.
            value ??= "Acos";

            // Selecting the current function again does nothing, which avoids renaming and
            // rewriting the custom value.
            if (string.Equals(_functionName, value, StringComparison.OrdinalIgnoreCase)) return;

            // An unrecognised name matches no case and leaves the fields unchanged, so the rename
            // and save below use the previous function.
            switch (value.ToLowerInvariant())
            {
                case "asin":  _functionName = "Asin"; FunctionFullName = "Arcsine";          _functionReal = Maths.Asin;  _functionCmpx = Maths.Asin;  break;
                case "acos":  _functionName = "Acos"; FunctionFullName = "Arccosine";        _functionReal = Maths.Acos;  _functionCmpx = Maths.Acos;  break;
                case "atan":  _functionName = "Atan"; FunctionFullName = "Arctangent";       _functionReal = Maths.Atan;  _functionCmpx = Maths.Atan;  break;
                case "asec":  _functionName = "Asec"; FunctionFullName = "Arcsecant";        _functionReal = Maths.Asec;  _functionCmpx = Maths.Asec;  break;
                case "acsc":  _functionName = "Acsc"; FunctionFullName = "Arccosecant";      _functionReal = Maths.Acsc;  _functionCmpx = Maths.Acsc;  break;
                case "acot":  _functionName = "Acot"; FunctionFullName = "Arccotangent";     _functionReal = Maths.Acot;  _functionCmpx = Maths.Acot;  break;
                case "asinh": _functionName = "Asinh"; FunctionFullName = "Hyperbolic Arcsine";      _functionReal = Maths.Asinh; _functionCmpx = Maths.Asinh; break;
                case "acosh": _functionName = "Acosh"; FunctionFullName = "Hyperbolic Arccosine";    _functionReal = Maths.Acosh; _functionCmpx = Maths.Acosh; break;
                case "atanh": _functionName = "Atanh"; FunctionFullName = "Hyperbolic Arctangent";   _functionReal = Maths.Atanh; _functionCmpx = Maths.Atanh; break;
                case "asech": _functionName = "Asech"; FunctionFullName = "Hyperbolic Arcsecant";    _functionReal = Maths.Asech; _functionCmpx = Maths.Asech; break;
                case "acsch": _functionName = "Acsch"; FunctionFullName = "Hyperbolic Arccosecant";  _functionReal = Maths.Acsch; _functionCmpx = Maths.Acsch; break;
                case "acoth": _functionName = "Acoth"; FunctionFullName = "Hyperbolic Arccotangent"; _functionReal = Maths.Acoth; _functionCmpx = Maths.Acoth; break;
            }

            // The component's displayed name follows the chosen function, for example "Arcsine".
            ModifyNameAndInfo(FunctionFullName, $"Apply the {FunctionFullName.ToLower()} function to a real or complex number.");

            // Stores the capitalised form, which the reading constructor restores on load.
            CustomValues.Set("Function", _functionName);
        }
    }

    /// <summary>
    /// Gets the full name of the currently active inverse trig function.
    /// </summary>
    public string FunctionFullName { get; private set; }

    /// <summary>
    /// Processes the component with the provided data access.
    /// </summary>
    /// <param name="access">Data access for component input and output.</param>
    protected override void Process(IDataAccess access)
    {
        if (!access.GetItem(0, out object item))
        {
            return;
        }

        // Real and angle inputs both arrive as a real value and go through the real overload, so
        // the result is always an angle in radians.
        var result = NumberLikeData.Cast(item, out _, out double real, out _, out Complex cmpx, out _);
        switch (result)
        {
            case NumberLikeType.Decimal:
            case NumberLikeType.Angle:
                access.SetItem(0, Angle.FromRadians(_functionReal(real)));
                break;

            case NumberLikeType.Complex:
                access.SetItem(0, _functionCmpx(cmpx));
                break;

            default:
                // Any other input type is reported as an error and leaves the output empty for
                // that item.
                access.AddError("Invalid data", $"The {FunctionFullName.ToLowerInvariant()} function doesn't handle data of type '{Naming.Format(item.GetType())}'.");
                break;
        }
    }
}


/// <summary>
/// Attributes for the <see cref="TrigInverseComponent"/>, including
/// an icon that visually represents the chosen inverse trigonometric function.
/// </summary>
public sealed class TrigInverseComponentAttributes : ComponentAttributes
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TrigInverseComponentAttributes"/> class 
	/// that applies custom attributes to the given <paramref name="owner"/> component.
	/// </summary>
	/// <param name="owner">The trigonometric inverse component owning these attributes.</param>
	public TrigInverseComponentAttributes(TrigInverseComponent owner) : base(owner)
    {
    }

    /// <summary>
    /// Draws the icon representing the current inverse trigonometric function.
    /// </summary>
    /// <param name="context">Eto drawing context.</param>
    /// <param name="skin">UI skin being used.</param>
    /// <param name="capsule">Capsule containing the icon.</param>
    /// <param name="shade">Shade defining the drawing area.</param>
	protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
    {
        var comp = (TrigInverseComponent)Owner;
        // The icon is reloaded only when the function changes, not on every repaint.
        if (!string.Equals(comp.Function, _iconName))
        {
            _iconName = comp.Function;
            _icon = ResolveIcon(_iconName);
        }
        var ictx = new IconContext(context, ContentBox, shade.Apex);
        _icon?.Draw(ictx);
    }

    /// <summary>
    /// Resolves an <see cref="IIcon"/> resource based on the given inverse trigonometric function name.
    /// </summary>
    /// <param name="func">Function name (e.g., "Asin", "Acos").</param>
    /// <returns>
    /// An <see cref="IIcon"/> instance, or null if no suitable resource is found.
    /// </returns>
    public static IIcon ResolveIcon(string func)
    {
        // Resource names are "Arc" plus the function name without its leading "A", so "Asinh"
        // resolves to "Arc" followed by "sinh" in word case.
        return AbstractIcon.FromResource("Arc" + func[1..].ToWordCase(), typeof(TrigInverseComponent));
    }

    private IIcon _icon;
    private string _iconName;
}

/// <summary>
/// A hint describing the all the available trigometric functions.
/// </summary>
public sealed class TrigHint : Hint<TrigComponent> {
    /// <summary>
    /// Initializes a new instance of the <see cref="TrigHint"/> class,
    /// defining a lightweight hint message for common trigonometric functions.
    /// </summary>
    public TrigHint()
      : base("All common trig functions¶are available from¶the component pop up.", Kind.Floating)
    { }
}

/// <summary>
/// A hint describing the available inverse trigonometric functions.
/// </summary>
public sealed class TrigInverseHint : Hint<TrigInverseComponent>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TrigInverseHint"/> class,
    /// specifying a hint for common inverse trigonometric functions.
    /// </summary>
    public TrigInverseHint()
      : base("All common inverse trig¶functions are available¶from the component pop up.",
             Kind.Floating)
    { }
}
