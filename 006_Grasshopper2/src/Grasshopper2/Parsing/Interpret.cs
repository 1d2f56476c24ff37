using System.Collections.Generic;
using System.Globalization;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;
using BigInteger = System.Numerics.BigInteger;
using Complex = System.Numerics.Complex;
namespace Grasshopper2.Parsing;

/// <summary>
/// Interprets notated text.
/// </summary>
public static class Interpret
{
    #region Number

    /// <summary>
    /// Word units accepted after a number, matched case-insensitively. Units written as a symbol
    /// ('°' or '%') are handled separately in Angle because they must touch the number.
    /// </summary>
    static readonly Dictionary<string, AngleKind> AngleUnits = new(StringComparer.OrdinalIgnoreCase)
    {
        { "deg", AngleKind.Degree }, { "degree", AngleKind.Degree }, { "degrees", AngleKind.Degree },
        { "rad", AngleKind.Radian }, { "radian", AngleKind.Radian }, { "radians", AngleKind.Radian },
        { "turn", AngleKind.Turn }, { "turns", AngleKind.Turn }
    };

    /// <summary>
    /// Reads angle notation, i.e. '90°' or '1.5708 rad'.
    /// </summary>
    public static Result<Angle> Angle(Fragments view)
    {
        // Structural defects reported by the view's own validation end the read before any
        // fragment is inspected, and keep the span that validation reported.
        if (Defective<Angle>(view, out var outcome))
            return outcome;

        var body = view.Reduced.InnerContent.Body;
        int offset = 0;

        // A sign in front of the amount belongs to the angle.
        double sign = 1d;
        // The sign is only taken when at least three fragments exist, so a sign is never consumed
        // when just one fragment follows it. For '-90°' the body is '-', '90', '°', giving sign -1
        // and offset 1.
        if (body.Length > 2 && IsSign(body[0], out sign))
            offset = 1;

        // After any sign exactly two fragments must remain, the number and its unit: '45 deg'
        // passes, while a bare '45' or '45 deg 2' fails here.
        if (body.Length - offset != 2 || body[offset] is not NumberFragment number)
            return Fail<Angle>(view, "Expected a number followed by an angle unit.");

        var follow = body[offset + 1];
        // The sign multiplies the number's fractional value before any unit is applied, so '-90°'
        // becomes an amount of -90.
        double amount = sign * number.Fractional;

        // Degrees and slopes are written as a symbol directly adjacent to the number.
        if (follow is SymbolFragment symbol)
        {
            // Adjacency is checked so that '90 °' with a space is rejected while '90°' is
            // accepted; the failure points at the symbol.
            if (!number.IsAdjacentTo(symbol))
                return Fail<Angle>(view, symbol,
                    $"There may be no whitespace in front of a '{symbol.Symbol}' unit.");

            switch (symbol.Symbol)
            {
                // A percentage is read as a slope and converted through Angle.FromSlope, so '100%'
                // hands it the amount 100.
                case '%':
                    return Succeed(view, Grasshopper2.Types.Numeric.Angle.FromSlope(amount));
                case '°':
                    return Succeed(view, new Angle(amount, AngleKind.Degree));
            }

            // Any other symbol after the number ends here, with the error positioned on that
            // symbol.
            return Fail<Angle>(view, symbol, $"'{symbol.Symbol}' is not an angle unit.");
        }

        // Word units may be separated from the number by whitespace, unlike symbol units; any
        // spelling in AngleUnits selects its kind, so '0.5 turns' gives an Angle of 0.5 with
        // AngleKind.Turn.
        if (follow is WordFragment word &&
            AngleUnits.TryGetValue(word.Text, out var kind))
            return Succeed(view, new Angle(amount, kind));

        return Fail<Angle>(view, follow, $"'{follow.Text}' is not an angle unit.");
    }

    /// <summary>
    /// Three pairs of spellings, matched case-insensitively, so 'YES' and 'Off' are accepted as
    /// well.
    /// </summary>
    static readonly Dictionary<string, bool> Booleans = new(StringComparer.OrdinalIgnoreCase)
    {
        { "true", true }, { "false", false },
        { "yes", true }, { "no", false },
        { "on", true }, { "off", false }
    };

    /// <summary>
    /// Reads boolean notation.
    /// </summary>
    public static Result<bool> Boolean(Fragments view)
    {
        if (Defective<bool>(view, out var outcome))
            return outcome;

        var body = view.Reduced.InnerContent.Body;
        // Only a single word fragment is accepted, so 'true false' fails because the body holds
        // two fragments.
        if (body.Length == 1 &&
            body[0] is WordFragment word &&
            Booleans.TryGetValue(word.Text, out var value))
            return Succeed(view, value);

        return Fail<bool>(view, "Expected a boolean constant such as 'true' or 'false'.");
    }

    /// <summary>
    /// The spellings of colour spaces which may precede explicit channels, mapped onto their canonical name.
    /// </summary>
    static readonly Dictionary<string, string> ColourSpaces = new(StringComparer.OrdinalIgnoreCase)
    {
        { "rgb", "rgb" }, { "col", "rgb" }, { "color", "rgb" }, { "colour", "rgb" },
        { "srgb", "srgb" },
        { "lrgb", "linrgb" }, { "linrgb", "linrgb" }, { "linearrgb", "linrgb" }, { "linear", "linrgb" },
        { "hsl", "hsl" }, { "hsv", "hsv" }, { "hsp", "hsp" },
        { "cmy", "cmy" }, { "xyz", "xyz" }, { "yxy", "yxy" },
        { "lab", "lab" }, { "oklab", "oklab" }, { "oklch", "oklch" }
    };

    /// <summary>
    /// Reads colour notation.
    /// </summary>
    /// <param name="view">The notation.</param>
    /// <param name="fuzzy">
    /// Whether an unknown name may be corrected towards the nearest known colour. See
    /// <see cref="ColourConversions.TryParseNamedColour"/>.
    /// </param>
    public static Result<Colour> Colour(Fragments view, bool fuzzy = false)
    {
        if (Defective<Colour>(view, out var outcome))
            return outcome;

        // A call such as 'hsv(120, 1, 1)' is read as explicit channels. Its name is checked
        // against ColourSpaces inside Channels, so an unknown call like 'foo(1, 2, 3)' fails there
        // and is never retried as a named colour.
        if (IsFunctionCall(view, out var name, out var arguments))
            return Channels(view, name!, arguments!);

        // Without a call, the whole trimmed text, inner spaces included, is offered to the
        // named-colour parser together with the fuzzy flag.
        string text = view.Reduced.InnerContent.Coverage().Trim();
        // The length test keeps blank text from reaching the named-colour parser; a result that
        // differs from the default of the call's return type counts as a match.
        if (text.Length > 0 && ColourConversions.TryParseNamedColour(text, out var named, fuzzy, true) != default)
            return Succeed(view, Grasshopper2.Types.Colour.Colour.FromEto(named));

        return Fail<Colour>(view, "Expected a colour name, or three channels in a named space such as 'rgb(0.6, 0.3, 0)'.");
    }

    /// <summary>
    /// Reads a colour constructed from explicit channels.
    /// </summary>
    static Result<Colour> Channels(Fragments view, WordFragment call, Fragments interior)
    {
        // The call name is mapped onto its canonical space name, so 'colour(…)', 'col(…)' and
        // 'rgb(…)' all reach the same case of the switch below.
        if (!ColourSpaces.TryGetValue(call.Text, out var space))
            return Fail<Colour>(view, call, $"'{call.Text}' is not a colour space.");

        var arguments = Arguments.Create(interior);
        // Named arguments are refused because channels are identified purely by their position.
        if (!arguments.AllPositional)
            return Fail<Colour>(view, call, $"The numbers behind '{call.Text}' are its channels, given in order.");

        // Three channels plus an optional fourth for alpha; 'rgb(1, 0)' or five values fail at the
        // call name.
        if (arguments.Count != 3 && arguments.Count != 4)
            return Fail<Colour>(view, call, $"'{call.Text}' takes three channels, with an optional alpha.");

        var fragments = new Fragments[arguments.Count];
        for (int i = 0; i < fragments.Length; i++)
        {
            // An empty channel, such as the middle one of 'rgb(1,,0)', is reported at that
            // argument's own position.
            if (arguments[i].IsEmpty)
                return Fail<Colour>(view, arguments[i].At, $"Channel {i + 1} is empty.");

            fragments[i] = arguments[i].Value!;
        }

        // The hue is the first channel of 'hsl', 'hsv' and 'hsp', and the last of 'oklch'.
        int hue = space is "hsl" or "hsv" or "hsp"
            ? 0
            : space is "oklch" ? 2 : -1;

        // Only the first three arguments are decoded as channels here; a fourth is read through
        // Opacity further down. A hue index of -1, used by spaces without a hue, means every
        // channel goes through AsChannel.
        var channels = new double[3];

        // asWhole stays true only while every channel is a whole number, and notation turns true
        // once any channel exceeds 1; together they decide the byte range below.
        bool asWhole = true;
        bool notation = false;
        for (int i = 0; i < 3; i++)
        {
            bool integral = false;
            // The hue channel accepts angles and leaves integral false, so a hue never counts
            // towards whole-number notation.
            var channel = i == hue ? AsHue(fragments[i]) : AsChannel(fragments[i], out integral);
            // A failing channel passes on its own result with a null value, so the error keeps the
            // span of that channel rather than of the whole call.
            if (!channel.Success)
                return channel.WithValue<Colour>(null!);

            channels[i] = channel.Value;
            asWhole &= integral;
            notation |= channel.Value > 1;
        }

        // 'srgb' always means 0-255 channels, 'rgb' only when every channel is whole and one exceeds 1.
        bool bytes = space == "srgb" || (space == "rgb" && asWhole && notation);
        // For 'rgb(255, 128, 0)' every channel is whole and 255 exceeds 1, so each is divided by
        // 255, giving about (1, 0.502, 0). 'rgb(1, 0, 0)' stays in the unit range because no
        // channel exceeds 1, and 'rgb(0.5, 200, 0)' stays unscaled because 0.5 is not whole.
        // 'srgb' is divided by 255 whatever its values.
        if (bytes)
        {
            channels[0] /= 255d;
            channels[1] /= 255d;
            channels[2] /= 255d;
        }

        float alpha = 1f;
        if (fragments.Length == 4)
        {
            // Alpha is read after the byte decision so that a whole alpha in byte notation, like
            // the last 255 in 'srgb(255, 0, 0, 255)', is scaled down to 1 along with the channels.
            var opacity = Opacity(fragments[3], bytes);
            if (!opacity.Success)
                return opacity.WithValue<Colour>(null!);

            alpha = opacity.Value;
        }

        // Each canonical space maps to its own Colour factory; the hue produced by AsHue arrives
        // as the first argument for hsl, hsv and hsp and as the third for oklch.
        switch (space)
        {
            case "srgb":
            case "rgb":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromRgb(channels[0], channels[1], channels[2], alpha));
            case "linrgb":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromRgbLinear(channels[0], channels[1], channels[2], alpha));
            case "hsl":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromHsl(channels[0], channels[1], channels[2], alpha));
            case "hsv":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromHsv(channels[0], channels[1], channels[2], alpha));
            case "hsp":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromHsp(channels[0], channels[1], channels[2], alpha));
            case "cmy":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromCmy(channels[0], channels[1], channels[2], alpha));
            case "xyz":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromXyz(channels[0], channels[1], channels[2], alpha));
            case "yxy":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromYxy(channels[0], channels[1], channels[2], alpha));
            case "lab":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromLab(channels[0], channels[1], channels[2], alpha));
            case "oklab":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromOklab(channels[0], channels[1], channels[2], alpha));
            case "oklch":
                return Succeed(view, Grasshopper2.Types.Colour.Colour.FromOklch(channels[0], channels[1], channels[2], alpha));
        }

        // Every entry of 'ColourSpaces' is handled above, so any other value is a bug.
        return Fail<Colour>(view, call, $"'{space}' is not a colour space.");
    }

    /// <summary>
    /// Reads a plain channel, i.e. a number without any unit.
    /// </summary>
    static Result<double> AsChannel(Fragments view, out bool integral)
    {
        // integral is cleared first, so every failure path leaves it false.
        integral = false;
        var value = NumericExpression(view);
        if (!value.Success)
            return value.WithValue<double>(0d);

        // The evaluator reports whole numbers as BigInteger and other reals as double; only these
        // two kinds make a channel, so an angle or a complex value such as '2i' fails below.
        switch (value.Value)
        {
            case BigInteger whole:
                integral = true;
                return value.WithValue((double)whole);
            case double real:
                return value.WithValue(real);
        }

        return Fail<double>(view, $"'{view.Coverage().Trim()}' is not a channel value.");
    }

    /// <summary>
    /// Reads a hue, i.e. a plain number meaning degrees or an angle in any other unit.
    /// </summary>
    static Result<double> AsHue(Fragments view)
    {
        // Angles are converted through their Degrees property, while plain whole or real numbers
        // are passed on unchanged; any other kind, such as a complex value, fails.
        var value = NumericExpression(view);
        if (value.Success)
            switch (value.Value)
            {
                case Angle angle:
                    return value.WithValue(angle.Degrees);
                case double real:
                    return value.WithValue(real);
                case BigInteger whole:
                    return value.WithValue((double)whole);
            }

        return Fail<double>(view, $"'{view.Coverage().Trim()}' is not a hue.");
    }

    /// <summary>
    /// Reads an opacity, either a plain number or one adorned with '%'.
    /// </summary>
    static Result<float> Opacity(Fragments view, bool bytes)
    {
        // The percentage test works on the reduced body so that a trailing '%' symbol can be split
        // off before the number is parsed.
        var fragments = view.Reduced;
        var body = fragments.Body;

        // A trailing '%' marks a percentage.
        if (body.Length > 1 && body[body.Length - 1] is SymbolFragment punctuation && punctuation.Symbol == '%')
        {
            // Only the fragments in front of '%' are parsed. Splitting first keeps the expression
            // reader from taking '50%' as a slope angle, which Number would reject. '50%' gives 50
            // and then 0.5, and '150%' is clipped to 1.
            var percentage = Number(fragments.Before(punctuation));
            if (!percentage.Success)
                return percentage.WithValue<float>(0f);

            return percentage.WithValue((float)(percentage.Value / 100d).Clip(0d, 1d));
        }

        // Without a percent sign the value is read like a colour channel, which also reports
        // whether it was written as a whole number.
        var channel = AsChannel(view, out bool integral);
        if (!channel.Success)
            return channel.WithValue<float>(0f);

        // Whole channels in byte notation are scaled down to the unit range.
        double value = bytes && integral ? channel.Value / 255d : channel.Value;
        // In byte notation a whole alpha is divided by 255, so 255 gives 1 and 128 about 0.502. A
        // fractional alpha such as 0.5 is taken as written, and either way the result is clipped
        // to 0..1.
        return channel.WithValue((float)value.Clip(0d, 1d));
    }

    /// <summary>
    /// Read a <see cref="NumberFragment"/> and interpret as a complex number.
    /// </summary>
    public static Result<Complex> Complex(Fragments view)
    {
        if (Defective<Complex>(view, out var outcome))
            return outcome;

        var body = view.Reduced.InnerContent.Body;

        // Blank content is reported here because the indexing below needs at least one fragment.
        if (body.Length == 0)
            return Fail<Complex>(view, "Expected a real or imaginary number.");

        int offset = 0;
        double sign = 1d;

        // A sign in front of the number belongs to the number itself.
        if (body.Length > 1 && IsSign(body[0], out sign))
            offset = 1;

        // It is valid to not begin with a number, i.e. 'i'.
        double amount = 1d;
        // With no number in front, amount stays 1, so 'i' and '-i' scale the unit by 1 and -1.
        if (body[offset] is NumberFragment number)
        {
            amount = number.Fractional;

            // offset now points just past the number, where either the end of the body or the
            // imaginary unit must follow.
            offset++;

            // A number may stand alone, i.e. '4'.
            if (offset == body.Length)
                return Succeed(view, new Complex(sign * amount, 0d));

            // The imaginary unit may only stand touching the number, to prevent simple floating-point information from
            // transitioning into complex-unit business.
            if (!number.IsAdjacentTo(body[offset]))
                return Fail<Complex>(view, body[offset], "The imaginary unit must touch the number scaling it.");
        }

        // What follows must be the imaginary unit.
        if (body[offset] is not WordFragment word ||
            !word.Is("i", StringComparison.InvariantCultureIgnoreCase))
            return Fail<Complex>(view, "Expected a real or imaginary number, i.e. '4', '5i' or 'i³'.");

        // The unit has been consumed; any fragments that remain must form its exponent.
        offset++;

        Complex unit = System.Numerics.Complex.ImaginaryOne;

        // The imaginary unit may be raised to an exponent, i.e. 'i³' or 'i^3'.
        if (offset < body.Length)
        {
            // Exponent returns a failure only for malformed exponents. A missing or detached one
            // leaves raised empty and offset unchanged, and the end check below then reports the
            // leftover, so 'i ³' fails at the '³'.
            var outcome2 = Exponent(view, word, body, ref offset, out var raised);
            if (outcome2 != null)
                return outcome2;

            if (raised.HasValue)
                unit = UnitPower(raised.Value);
        }

        // Every fragment must have been consumed, so '5i 3' fails at the trailing '3'.
        if (offset != body.Length)
            return Fail<Complex>(view, body[offset], $"'{body[offset].Text}' is not part of complex notation.");

        // Worked example: '-2i³' gives sign -1, amount 2 and unit UnitPower(3) = -i, so the result
        // is -1 · 2 · (-i) = 2i, while 'i^2' gives -1.
        return Succeed(view, sign * amount * unit);
    }

    /// <summary>
    /// Reads the exponent of an imaginary unit, i.e. the '3' in 'i³' or '^3'.
    /// </summary>
    /// <returns>
    /// Null when the reading worked, or the failure when it did not.
    /// </returns>
    static Result<Complex>? Exponent(Fragments view, Fragment unit, Fragment[] body, ref int index, out BigInteger? raised)
    {
        // raised starts empty so the caller can tell a missing exponent from a parsed one. Only a
        // superscript number or a caret is handled; any other fragment falls through untouched and
        // is left for the caller's end check.
        raised = null;
        switch (body[index])
        {
            case NumberFragment number when number.Notation.HasFlag(NumberNotation.Superscript):
                // A superscript separated from the unit by whitespace is left unconsumed rather
                // than rejected at this point.
                if (!unit.IsAdjacentTo(number))
                    return null;

                if (!number.IsIntegral)
                    return Fail<Complex>(view, number, "The imaginary unit may only be raised to a whole power.");

                raised = number.Integral;
                index++;
                break;
            case SymbolFragment { Symbol: '^' } caret:
                // A caret at the very end of the body has no exponent to read.
                if (index + 1 >= body.Length)
                    return Fail<Complex>(view, caret, "The caret must be followed by an exponent.");

                // Only whole exponents are accepted, so 'i^0.5' fails here; in the caret form the
                // exponent need not touch the caret.
                if (body[index + 1] is not NumberFragment exponent || !exponent.IsIntegral)
                    return Fail<Complex>(view, body[index + 1],
                        "The imaginary unit may only be raised to a whole power.");

                raised = exponent.Integral;
                // Both the caret and its exponent are consumed, so the index moves forward by two.
                index += 2;
                break;
        }

        return null;
    }

    /// <summary>
    /// The value of the imaginary unit raised to an integral power.
    /// </summary>
    static Complex UnitPower(BigInteger exponent) => ((int)(exponent % 4 + 4) % 4) switch
    {
        0 => System.Numerics.Complex.One,
        1 => System.Numerics.Complex.ImaginaryOne,
        2 => -System.Numerics.Complex.One,
        _ => -System.Numerics.Complex.ImaginaryOne,
    };

    #endregion

    #region Space

    /// <summary>
    /// Names of the world axes plus 'zero', looked up case-insensitively and filled once by
    /// BuildDirections.
    /// </summary>
    static readonly Dictionary<string, Vector3d> Directions = BuildDirections();

    /// <summary>
    /// Each axis gets three spellings, so x yields 'x', 'xaxis' and 'worldx', and 'zero' adds one
    /// more entry, for ten in all. Hyphenated forms such as 'x-axis' reach these keys because
    /// Direction joins the words around a hyphen.
    /// </summary>
    static Dictionary<string, Vector3d> BuildDirections()
    {
        var directions = new Dictionary<string, Vector3d>(StringComparer.OrdinalIgnoreCase);
        string[] names = { "x", "y", "z" };
        Vector3d[] vectors = { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };

        for (int i = 0; i < names.Length; i++)
        {
            directions[names[i]] = vectors[i];
            directions[names[i] + "axis"] = vectors[i];
            directions["world" + names[i]] = vectors[i];
        }

        directions["zero"] = Vector3d.Zero;

        return directions;
    }

    /// <summary>
    /// Slots 0, 1 and 2 feed x, y and z in CoordinateArguments; the third slot being bound is how a
    /// uv-point detects an unwanted third coordinate.
    /// </summary>
    static readonly ArgumentSyntax[] CoordinateSyntax =
    {
        ArgumentSyntax.Optional("x", "x", "u"),
        ArgumentSyntax.Optional("y", "y", "v"),
        ArgumentSyntax.Optional("z", "z", "w")
    };

    /// <summary>
    /// Reads a coordinate, i.e. '3, 4, 5' or '(3, 4.2 m, 5)'.
    /// </summary>
    public static Result<double[]> Coordinate(Fragments view)
    {
        if (Defective<double[]>(view, out var outcome))
            return outcome;

        // Parts splits on commas when any exist and otherwise on whitespace gaps, so '3, 4, 5' and
        // '3 4 5' both yield three parts.
        var parts = Parts(view.Reduced.InnerContent);
        // A single value is refused so that a lone number is never taken for a coordinate; upper
        // limits on the count are left to Point2, Point3 and Vector3.
        if (parts.Length < 2)
            return Fail<double[]>(view, "A coordinate needs at least two numbers.");

        return AsNumbers(view, parts);
    }

    /// <summary>
    /// Reads the named form of a coordinate. Absent components stand unbound.
    /// </summary>
    static Result<double[]> CoordinateArguments(Fragments view, Fragments interior, int most)
    {
        // Binding failures come back already positioned on the offending argument, so they are
        // returned as they are.
        if (!Bind<double[]>(interior, CoordinateSyntax, out var arguments, out var outcome))
            return outcome!;

        // most is 2 for uv-points, and binding the third slot there is an error rather than
        // something silently ignored.
        if (most < 3 && arguments[2] != null)
            return Fail<double[]>(view, "A uv-point has no third coordinate.");

        // Unbound components keep the array default of 0, so 'point(y = 2)' gives (0, 2, 0).
        var value = new double[most];
        for (int i = 0; i < value.Length; i++)
            if (arguments[i] != null)
            {
                // Each bound component is read as a plain number, so an angle or complex value
                // inside a component fails with that component's own error.
                var number = Number(arguments[i]!.Value);
                if (!number.Success)
                    return number.WithValue<double[]>(null!);

                value[i] = number.Value;
            }

        return Succeed(view, value);
    }

    /// <summary>
    /// Reads a uv-point, i.e. '3, 4' or 'p2(u = 3, v = 4)'.
    /// </summary>
    public static Result<Point2d> Point2(Fragments view)
    {
        // The constructor form is tried first, and its name must be one of the uv-point spellings;
        // the arguments are then bound like those of any coordinate call.
        if (IsFunctionCall(view, out var name, out var arguments))
        {
            if (!name!.Is("p2", "uv", "point2"))
                return Fail<Point2d>(view, name, $"'{name.Text}' is not a uv-point constructor.");

            var component = CoordinateArguments(view, arguments!, 2);
            if (!component.Success)
                return component.WithValue<Point2d>(default);

            return Succeed(view, new Point2d(component.Value[0], component.Value[1]));
        }

        var outcome = Coordinate(view);
        if (!outcome.Success)
            return outcome.WithValue<Point2d>(default);

        var coordinate = outcome.Value;
        // '3, 4, 5' is rejected rather than truncated, because a uv-point takes exactly two
        // numbers.
        if (coordinate.Length != 2)
            return Fail<Point2d>(view,
                $"A uv-point needs exactly two numbers, not {coordinate.Length}.");

        return Succeed(view, new Point2d(coordinate[0], coordinate[1]));
    }

    /// <summary>
    /// Reads a point, i.e. '3, 4' or 'point(x = 3, y = 4, z = 5)'.
    /// </summary>
    public static Result<Point3d> Point3(Fragments view)
    {
        if (IsFunctionCall(view, out var name, out var arguments))
        {
            if (!name!.Is("p", "p3", "pt", "point", "point3"))
                return Fail<Point3d>(view, name, $"'{name.Text}' is not a point constructor.");

            var component = CoordinateArguments(view, arguments!, 3);
            if (!component.Success)
                return component.WithValue<Point3d>(default);

            return Succeed(view, new Point3d(component.Value[0], component.Value[1], component.Value[2]));
        }

        var outcome = Coordinate(view);
        if (!outcome.Success)
            return outcome.WithValue<Point3d>(default);

        var coordinate = outcome.Value;
        // Two numbers are lifted into space by setting z to 0, so '3, 4' gives (3, 4, 0); four or
        // more fail below.
        switch (coordinate.Length)
        {
            case 2:
                return Succeed(view, new Point3d(coordinate[0], coordinate[1], 0d));
            case 3:
                return Succeed(view, new Point3d(coordinate[0], coordinate[1], coordinate[2]));
        }

        return Fail<Point3d>(view, $"A point needs either two or three numbers, not {coordinate.Length}.");
    }

    /// <summary>
    /// Reads a vector, i.e. '3, 4' or '-z'.
    /// </summary>
    public static Result<Vector3d> Vector3(Fragments view)
    {
        if (Defective<Vector3d>(view, out var invalid))
            return invalid;

        if (IsFunctionCall(view, out var name, out var arguments))
        {
            if (!name!.Is("v", "v3", "vec", "vector", "vector3"))
                return Fail<Vector3d>(view, name, $"'{name.Text}' is not a vector constructor.");

            var component = CoordinateArguments(view, arguments!, 3);
            if (!component.Success)
                return component.WithValue<Vector3d>(default);

            return Succeed(view, new Vector3d(component.Value[0], component.Value[1], component.Value[2]));
        }

        // Axis names are tried before numbers, so 'x', '-z' and 'world-y' resolve to axis vectors;
        // only when that fails is the text read as a coordinate.
        var direction = Direction(view);
        if (direction.Success)
            return direction;

        var outcome = Coordinate(view);
        if (!outcome.Success)
            return outcome.WithValue<Vector3d>(default);

        var coordinate = outcome.Value;
        switch (coordinate.Length)
        {
            case 2:
                return Succeed(view, new Vector3d(coordinate[0], coordinate[1], 0d));
            case 3:
                return Succeed(view, new Vector3d(coordinate[0], coordinate[1], coordinate[2]));
        }

        return Fail<Vector3d>(view, $"A vector needs either two or three numbers, not {coordinate.Length}.");
    }

    /// <summary>
    /// Reads the name of an axis, either alone or with a sign in front of it.
    /// </summary>
    static Result<Vector3d> Direction(Fragments view)
    {
        // The sign is only taken when something follows it, so a lone '-' becomes the name '-' and
        // fails the lookup.
        var body = view.Reduced.InnerContent.Body;
        double sign = 1d;
        int offset = 0;

        if (body.Length > 1 && IsSign(body[0], out sign))
            offset = 1;

        string? name = null;
        // Either one fragment names the axis, or three fragments form a hyphenated name whose
        // parts are joined without the hyphen; '-x-axis' gives sign -1 and the key 'xaxis'.
        if (body.Length - offset == 1)
            name = body[offset].Text;
        else if (body.Length - offset == 3 && body[offset + 1] is SymbolFragment hyphen && hyphen.Symbol == '-')
            name = body[offset].Text + body[offset + 2].Text;

        if (name == null)
            return Fail<Vector3d>(view, "Expected the name of an axis.");

        // The lookup is case-insensitive, so 'WorldZ' is accepted; 'zero' maps to the zero vector,
        // which a sign leaves at zero.
        if (!Directions.TryGetValue(name, out var vector))
            return Fail<Vector3d>(view, $"'{name}' is not the name of an axis.");

        return Succeed(view, sign * vector);
    }

    /// <summary>
    /// Whether the notation is a call of a constructor-like function, i.e. 'name(interior)'.
    /// </summary>
    internal static bool IsFunctionCall(Fragments view, out WordFragment? name, out Fragments? arguments)
    {
        // Both outputs are null whenever the method returns false; callers read them with the
        // null-forgiving operator only after a true result.
        name = null;
        arguments = null;

        var body = view.Reduced.InnerContent.Body;
        // A call needs at least a name, an opening bracket and its partner, so 'f()' is the
        // shortest accepted form.
        if (body.Length < 3)
            return false;

        if (body[0] is not WordFragment word)
            return false;

        if (body[1] is not BracketFragment bracket || !bracket.IsOpening)
            return false;

        // The brackets must enclose everything that remains.
        if (!ReferenceEquals(bracket.Partner, body[body.Length - 1]))
            return false;

        // The outputs are set only after every check passed; 'rgb(1,0,0) x' fails the partner test
        // because the closing bracket is not the last fragment.
        name = word;
        arguments = bracket.Interior;

        return true;
    }

    #endregion

    #region Structure

    /// <summary>
    /// Reads named and positional arguments against a syntax, reporting the first defect otherwise.
    /// </summary>
    public static bool Bind<T>(Fragments arguments, ArgumentSyntax[] syntax,
        out Argument[] bound, out Result<T>? failure)
    {
        // bound is assigned up front so the out parameter has a value on every early return.
        bound = null!;
        if (Defective(arguments, out failure))
            return false;

        // The first binding defect becomes a failure on the argument view, positioned at the
        // offending fragment when the binder names one and spanning all arguments otherwise.
        if (!Arguments.Create(arguments).TryBind(syntax, out bound, out var error, out var at))
        {
            failure = at == null
                ? Fail<T>(arguments, error!)
                : Fail<T>(arguments, at, error!);

            return false;
        }

        failure = null;
        return true;
    }

    /// <summary>
    /// Whether the notation is outright defective.
    /// </summary>
    static bool Defective<T>(Fragments view, out Result<T>? failure)
    {
        // A null view is a caller error and throws, unlike malformed text, which produces a failed
        // result.
        if (view == null)
            throw new ArgumentNullException(nameof(view));

        // The validation outcome's span is copied into the typed failure, so every reader reports
        // structural defects at the same place whatever T is.
        var outcome = view.Validate();
        if (outcome.Success)
        {
            failure = null;
            return false;
        }

        failure = Result<T>.Fail(outcome.Error, view.Source, outcome.Start, outcome.After);
        return true;
    }

    /// <summary>
    /// Parses arguments, splitting on comma symbols or on whitespace.
    /// </summary>
    static Fragments[] Parts(Fragments inner)
    {
        // Any comma switches the whole content to comma splitting, so '3 4, 5' yields the two
        // parts '3 4' and '5'.
        if (inner.Find(fragment => fragment is SymbolFragment { Symbol: ',' }).Length > 0)
            return inner.Split(',');

        var body = inner.Body;
        if (body.Length == 0)
            return [];

        var parts = new List<Fragments>();
        int start = 0;
        // The loop runs one step past the end so the final run is also closed; a part ends
        // wherever a fragment does not touch its predecessor, so in '-3 4' the '-' touches '3',
        // giving the parts '-3' and '4'.
        for (int i = 1; i <= body.Length; i++)
        {
            if (i != body.Length && body[i].IsAdjacentTo(body[i - 1]))
                continue;

            parts.Add(inner.Segment(body[start], body[i - 1]));
            start = i;
        }

        return parts.ToArray();
    }

    /// <summary>
    /// Parts are read in order and the first failing one ends the read with its own error, so a
    /// partially valid list returns no numbers at all.
    /// </summary>
    static Result<double[]> AsNumbers(Fragments view, Fragments[] parts)
    {
        var value = new double[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            var number = Number(parts[i]);
            if (!number.Success)
                return number.WithValue<double[]>(null!);

            value[i] = number.Value;
        }

        return Succeed(view, value);
    }

    static Result<T> Succeed<T>(Fragments view, T value) =>
        Result<T>.Succeed(value, view.Source, view.Head.Start, view.Tail.Start);

    /// <summary>
    /// The view-wide failure covers the same span as Succeed, from the first fragment's start to
    /// the last fragment's start, while the overload below narrows the span to one fragment from
    /// its start to its end.
    /// </summary>
    static Result<T> Fail<T>(Fragments view, string message) =>
        Result<T>.Fail(message, view.Source, view.Head.Start, view.Tail.Start);

    static Result<T> Fail<T>(Fragments view, Fragment at, string message) =>
        Result<T>.Fail(message, view.Source, at.Start, at.After);

    #endregion

    #region Temporal

    /// <summary>
    /// Built once: 3 separators times 3 month styles times 5 time suffixes gives 45 exact formats.
    /// </summary>
    static readonly string[] DateFormats = BuildDateFormats();

    /// <summary>
    /// Every format starts with a four-digit year and uses the same separator twice, so
    /// '2024-05-01' matches 'yyyy-M-d' while a mixed '2024-05/01' matches none; 'MMM' and 'MMMM'
    /// accept month names such as 'May' under the invariant culture.
    /// </summary>
    static string[] BuildDateFormats()
    {
        string[] separators = { "/", "-", "." };
        string[] months = { "M", "MMM", "MMMM" };
        string[] times = { "", " H:mm", " H:mm:ss", " HH:mm", " HH:mm:ss" };
        var formats = new List<string>(separators.Length * months.Length * times.Length);
        foreach (var separator in separators)
        foreach (var month in months)
        foreach (var time in times)
            formats.Add($"yyyy{separator}{month}{separator}d{time}");

        return formats.ToArray();
    }

    /// <summary>
    /// Reads a date and time, i.e. '2024-05-01' or '2024/05/01 13:45'.
    /// </summary>
    public static Result<DateTime> Date(Fragments view)
    {
        if (Defective<DateTime>(view, out var outcome))
            return outcome;

        // Whitespace runs are collapsed to single spaces, so '2024-05-01   13:45' still matches
        // the ' H:mm' suffix.
        string text = Collapse(view.Reduced.InnerContent.Coverage());
        if (text.Length == 0)
            return Fail<DateTime>(view, "Expected a date.");

        // The clock is read once, so 'today', 'yesterday' and 'tomorrow' all derive from the same
        // instant; 'utcnow' reads the UTC clock separately. Keywords are compared in lower case.
        var now = System.DateTime.Now;
        switch (text.ToLowerInvariant())
        {
            case "now":
                return Succeed(view, now);
            case "utcnow":
                return Succeed(view, System.DateTime.UtcNow);
            case "today":
                return Succeed(view, now.Date);
            case "yesterday":
                return Succeed(view, now.Date.AddDays(-1));
            case "tomorrow":
                return Succeed(view, now.Date.AddDays(1));
        }

        if (System.DateTime.TryParseExact(
                text,
                DateFormats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var date))
            return Succeed(view, date);

        // Otherwise it might be plain time notation, which defaults to the current date.
        var time = Time(view);
        // A time such as '13:45' becomes today's date plus that span, and '1 day 08:00' lands on
        // tomorrow at eight.
        if (time.Success)
            return Succeed(view, now.Date + time.Value);

        return Fail<DateTime>(view,
            $"'{text}' is not a date. Dates start with a four digit year, i.e. '2024-05-01'.");
    }

    #endregion

    #region Functional

    /// <summary>
    /// Interprets a numeric expression.
    /// </summary>
    /// <returns>
    /// A <see cref="BigInteger"/>, <see cref="double"/>, <see cref="Complex"/> or <see cref="Angle"/>,
    /// or an error.
    /// </returns>
    public static Result<object> NumericExpression(Fragments view, CancellationToken token = default)
    {
        if (Defective<object>(view, out var outcome))
            return outcome;

        var inner = view.Reduced.InnerContent;
        if (inner.Body.Length == 0)
            return Fail<object>(view, "Expected a numeric expression.");

        // The variable is disallowed, so an 'x' here is taken as a function name and fails as an
        // unknown function.
        var parser = new ExpressionParser(inner, allowVariable: false);
        // Parse errors carry an optional fragment; the failure spans that fragment when one is
        // given and the whole view otherwise. Evaluation errors below follow the same pattern.
        if (!parser.TryParse(out var node))
            return parser.ErrorAt == null
                ? Fail<object>(view, parser.Error!)
                : Fail<object>(view, parser.ErrorAt, parser.Error!);

        // A fresh Valuation without a variable collects the first evaluation error and carries the
        // cancellation token into the binary, call and factorial nodes.
        var state = new Valuation(token);
        if (!node.TryEvaluate(state, out var value))
            return state.ErrorAt == null
                ? Fail<object>(view, state.Error!)
                : Fail<object>(view, state.ErrorAt, state.Error!);

        // The resulting NumericValue is boxed as a plain object, which callers such as Number and
        // Numeric then switch on by runtime type.
        return Succeed(view, value.ToObject());
    }

    /// <summary>
    /// Interprets function notation, i.e. 'a*x^2 + b*x + c'.
    /// </summary>
    /// <remarks>
    /// Polynomials, sines, cosines, tangents, absolute values, logarithms and exponentials lower into their
    /// function objects where possible. Anything else is compiled through
    /// <see cref="Grasshopper2.Expressions.Expression"/>.
    /// </remarks>
    public static Result<Function> Function(Fragments view)
    {
        if (Defective<Function>(view, out var outcome))
            return outcome;

        // The scan for 'x' runs before parsing, so a constant such as '3 + 4' is refused here even
        // though it would parse.
        if (!HasVariable(view))
            return Fail<Function>(view, "A function requires a variable named 'x'.");

        var inner = view.Reduced.InnerContent;
        if (inner.Body.Length == 0)
            return Fail<Function>(view, "Expected function notation.");

        var parser = new ExpressionParser(inner, allowVariable: true);
        if (!parser.TryParse(out var node))
            return parser.ErrorAt == null
                ? Fail<Function>(view, parser.Error!)
                : Fail<Function>(view, parser.ErrorAt, parser.Error!);

        // A bare variable is the identity.
        if (node is VariableNode)
            return Succeed<Function>(view, new IdentityFunction());

        // Lowering is tried first. A false result without Fatal means some part has no exact
        // function object, such as 'x % 3' or 'factorial(x)', and the expression is then compiled
        // as code instead.
        var builder = new FunctionBuilder();
        if (builder.TryLower(node, out var standard))
            return Succeed(view, standard);

        // A fatal lowering failure, such as a constant part that evaluates to a complex number, is
        // reported at once rather than retried as code.
        if (builder.Fatal)
            return builder.ErrorAt == null
                ? Fail<Function>(view, builder.Error!)
                : Fail<Function>(view, builder.ErrorAt, builder.Error!);

        // Whatever cannot be lowered exactly is compiled as code.
        if (!builder.TryCode(node, out var code))
            return builder.ErrorAt == null
                ? Fail<Function>(view, builder.Error!)
                : Fail<Function>(view, builder.ErrorAt, builder.Error!);

        // The returned expression, not the out value, decides success; for 'x % 3' the code handed
        // over is 'x % 3', with the constant printed by FormatReal.
        var expression = Expression.TryCreate(code, out var coded);
        if (expression == null)
            return Fail<Function>(view, "The notation could not be converted into a function.");

        // The compiled expression is wrapped with an empty array of extra named functions.
        return Succeed(view, (Function)new ExpressionFunction(expression, Array.Empty<(string, Function)>()));
    }

    /// <summary>
    /// Any word fragment spelled 'x', in either case, counts as the variable.
    /// </summary>
    static bool HasVariable(Fragments view)
    {
        foreach (var fragment in view)
            if (fragment is WordFragment word && word.Is("x", StringComparison.InvariantCultureIgnoreCase))
                return true;

        return false;
    }

    /// <summary>
    /// A named function.
    /// </summary>
    sealed class Builtin
    {
        /// <summary>
        /// Minimum and Maximum bound the argument count that TryCall checks; Real is always
        /// supplied, while Complex stays null for functions without a complex form.
        /// </summary>
        public Builtin(string name, int minimum, int maximum, Func<double[], double> real, Func<Complex[], Complex>? complex = null)
        {
            Name = name;
            Minimum = minimum;
            Maximum = maximum;
            Real = real;
            Complex = complex;
        }

        public string Name { get; }

        public int Minimum { get; }

        public int Maximum { get; }

        public Func<double[], double> Real { get; }

        public Func<Complex[], Complex>? Complex { get; }

        /// <summary>
        /// Builds the message shown for a wrong count: a Maximum of int.MaxValue marks a variadic
        /// function, equal bounds an exact count, so 'atan2' needs 2 arguments, and otherwise a
        /// range, so 'log' needs between 1 and 2.
        /// </summary>
        public string Arity()
        {
            if (Maximum == int.MaxValue)
                return $"'{Name}' needs at least {Minimum} argument{(Minimum == 1 ? "" : "s")}.";

            if (Minimum == Maximum)
                return $"'{Name}' needs {Minimum} argument{(Minimum == 1 ? "" : "s")}.";

            return $"'{Name}' needs between {Minimum} and {Maximum} arguments.";
        }
    }

    /// <summary>
    /// Case-insensitive table from name to Builtin. Each Builtin keeps the lowercase key as its
    /// Name, so FunctionBuilder can switch on exact spellings such as 'sin' whatever case was
    /// typed.
    /// </summary>
    static readonly Dictionary<string, Builtin> Functions = BuildFunctions();

    // Sorted by category.
    static Dictionary<string, Builtin> BuildFunctions()
    {
        var table = new Dictionary<string, Builtin>(StringComparer.OrdinalIgnoreCase);
        // Wraps single-argument delegates as array delegates; TryCall checks the count before any
        // call, so on[0] always exists. A null complex delegate stays null instead of being
        // wrapped.
        static void Unary(string name, Func<double, double> real, Func<Complex, Complex>? complex, Dictionary<string, Builtin> table) =>
            table[name] = new(name, 1, 1, on => real(on[0]), complex is null ? null : on => complex(on[0]));

        static void Binary(string name, Func<double, double, double> real, Func<Complex, Complex, Complex>? complex, Dictionary<string, Builtin> table) =>
            table[name] = new(name, 2, 2, on => real(on[0], on[1]), complex is null ? null : on => complex(on[0], on[1]));

        // Variadic entries take one or more arguments and have no complex form.
        static void Variadic(string name, Func<double[], double> real, Dictionary<string, Builtin> table) =>
            table[name] = new(name, 1, int.MaxValue, real);

        // Bounded argument counts with a real form only; the delegate itself must handle every
        // count between the bounds.
        static void Limited(string name, int minimum, int maximum, Func<double[], double> real, Dictionary<string, Builtin> table) =>
            table[name] = new(name, minimum, maximum, real);

        // The root of a negative real lies on the side given by the sign of its zero imaginary part.
        static Complex Sqrt(Complex z)
        {
            // Non-negative reals and values with a nonzero imaginary part go straight to
            // Complex.Sqrt.
            if (z.Imaginary != 0d || z.Real >= 0d)
                return System.Numerics.Complex.Sqrt(z);

            // For a negative real the root is purely imaginary, and its sign follows the sign bit
            // of the zero imaginary part: -4 with +0 gives 2i, with -0 gives -2i. Comparing with
            // 0d could not tell those apart, since -0.0 == 0.0.
            double root = Math.Sqrt(-z.Real);
            if (BitConverter.DoubleToInt64Bits(z.Imaginary) < 0L)
                root = -root;

            return new Complex(0d, root);
        }

        // Trigonometry.
        Unary("sin", Maths.Sin, System.Numerics.Complex.Sin, table);
        // Each trigonometric entry pairs a real delegate with its System.Numerics counterpart,
        // which CallNode uses for complex arguments or when the real form returns NaN.
        Unary("cos", Maths.Cos, System.Numerics.Complex.Cos, table);
        Unary("tan", Maths.Tan, System.Numerics.Complex.Tan, table);
        // System.Numerics has no reciprocal trigonometric functions, so the complex forms divide
        // one by the base function, e.g. sec(z) = 1 / cos(z).
        Unary("sec", Maths.Sec, z => System.Numerics.Complex.One / System.Numerics.Complex.Cos(z), table);
        Unary("csc", Maths.Csc, z => System.Numerics.Complex.One / System.Numerics.Complex.Sin(z), table);
        Unary("cot", Maths.Cot, z => System.Numerics.Complex.One / System.Numerics.Complex.Tan(z), table);
        Unary("sinc", x => Maths.Sinc(x), null, table);
        Unary("asin", Maths.Asin, System.Numerics.Complex.Asin, table);
        Unary("acos", Maths.Acos, System.Numerics.Complex.Acos, table);
        Unary("atan", Maths.Atan, System.Numerics.Complex.Atan, table);
        // The inverse reciprocals use the base inverses of the reciprocal argument, e.g. asec(z) =
        // acos(1/z).
        Unary("asec", Maths.Asec, z => System.Numerics.Complex.Acos(System.Numerics.Complex.One / z), table);
        Unary("acsc", Maths.Acsc, z => System.Numerics.Complex.Asin(System.Numerics.Complex.One / z), table);
        Unary("acot", Maths.Acot, z => System.Numerics.Complex.Atan(System.Numerics.Complex.One / z), table);
        // atan2 has no complex form, so a complex argument makes it fail in CallNode.
        Binary("atan2", Math.Atan2, null, table);

        // Hyperbolic functions.
        Unary("sinh", Maths.Sinh, System.Numerics.Complex.Sinh, table);
        Unary("cosh", Maths.Cosh, System.Numerics.Complex.Cosh, table);
        Unary("tanh", Maths.Tanh, System.Numerics.Complex.Tanh, table);
        Unary("sech", Maths.Sech, z => System.Numerics.Complex.One / System.Numerics.Complex.Cosh(z), table);
        Unary("csch", Maths.Csch, z => System.Numerics.Complex.One / System.Numerics.Complex.Sinh(z), table);
        Unary("coth", Maths.Coth, z => System.Numerics.Complex.One / System.Numerics.Complex.Tanh(z), table);
        // System.Numerics offers no inverse hyperbolic functions, so the complex forms use
        // logarithmic identities, e.g. asinh(z) = ln(z + sqrt(z² + 1)) and atanh(z) = ½ ln((1 + z)
        // / (1 - z)).
        Unary("asinh", Maths.Asinh, z => System.Numerics.Complex.Log(z + System.Numerics.Complex.Sqrt(z * z + System.Numerics.Complex.One)), table);
        Unary("acosh", Maths.Acosh, z => System.Numerics.Complex.Log(z + System.Numerics.Complex.Sqrt(z * z - System.Numerics.Complex.One)), table);
        Unary("atanh", Maths.Atanh, z => 0.5 * System.Numerics.Complex.Log((System.Numerics.Complex.One + z) / (System.Numerics.Complex.One - z)), table);
        Unary("asech", Maths.Asech, z => System.Numerics.Complex.Log(System.Numerics.Complex.One / z + System.Numerics.Complex.Sqrt(System.Numerics.Complex.One / (z * z) - System.Numerics.Complex.One)), table);
        Unary("acsch", Maths.Acsch, z => System.Numerics.Complex.Log(System.Numerics.Complex.One / z + System.Numerics.Complex.Sqrt(System.Numerics.Complex.One / (z * z) + System.Numerics.Complex.One)), table);
        Unary("acoth", Maths.Acoth, z => 0.5 * System.Numerics.Complex.Log((z + System.Numerics.Complex.One) / (z - System.Numerics.Complex.One)), table);

        // Roots and logarithms.
        Unary("sqrt", Maths.Sqrt, Sqrt, table);
        // The complex cube root is the principal value of z^(1/3); for -8 that is 1 + 1.732i, not
        // -2.
        Unary("cbrt", Maths.Cbrt, z => System.Numerics.Complex.Pow(z, 1d / 3d), table);
        Unary("exp", Math.Exp, System.Numerics.Complex.Exp, table);
        Unary("ln", Math.Log, System.Numerics.Complex.Log, table);
        // The complex base-2 logarithm divides the natural logarithm by ln 2.
        Unary("log2", x => Math.Log(x, 2d), z => System.Numerics.Complex.Log(z) / Math.Log(2d), table);
        Unary("log10", Math.Log10, System.Numerics.Complex.Log10, table);
        // pow is the one binary entry that also has a complex form.
        Binary("pow", Math.Pow, System.Numerics.Complex.Pow, table);
        // With two arguments the second is the base, as Math.Log(value, base) takes it, so 'log(8,
        // 2)' is 3.
        Limited("log", 1, 2, a => a.Length == 1 ? Math.Log(a[0]) : Math.Log(a[0], a[1]), table);

        // Magnitudes.
        Unary("abs", Math.Abs, z => System.Numerics.Complex.Abs(z), table);
        // 'abz' registers the same delegates as 'abs' under its own name.
        Unary("abz", Math.Abs, z => System.Numerics.Complex.Abs(z), table);
        // floor and ceiling have no complex forms, so a NaN result is returned as it is and a
        // complex argument fails.
        Unary("floor", Math.Floor, null, table);
        Unary("ceiling", Math.Ceiling, null, table);
        // Rounding uses MidpointRounding.AwayFromZero, so 'round(2.5)' is 3. The digit count is
        // clamped to 0..15 because Math.Round rejects more than 15 digits: 'round(3.14159, 2)' is
        // 3.14 and 'round(1.5, -1)' rounds to 0 digits, giving 2.
        Limited("round", 1, 2, a => a.Length == 1
            ? Math.Round(a[0], MidpointRounding.AwayFromZero)
            : Math.Round(a[0], (int)Math.Max(0d, Math.Min(15d, a[1])), MidpointRounding.AwayFromZero), table);

        // Extrema and means.
        Variadic("min", Maths.Min, table);
        Variadic("max", Maths.Max, table);
        Variadic("mid", Maths.Mid, table);
        // The means take exactly two arguments and have no complex forms.
        Binary("am", Maths.AM, null, table);
        Binary("gm", Maths.GM, null, table);
        Binary("hm", Maths.HM, null, table);
        Binary("agm", Maths.AGM, null, table);

        // Combinatorics.
        Unary("factorial", x => Maths.Factorial(x, CancellationToken.None), null, table);
        Unary("gamma", Maths.Gamma, null, table);
        Unary("digamma", Maths.DiGamma, null, table);
        // Harmonic and prime indices go through Whole, which rounds the argument and maps NaN or
        // out-of-range values to 0.
        Unary("harmonic", n => Maths.Harmonic(Whole(n)), null, table);
        Unary("prime", n => Maths.NthPrime(Whole(n)), null, table);
        // These table entries run without cancellation; the '!' operator and the 'factorial' call
        // are instead routed through NumericValue.TryFactorial with the evaluation's token.
        Binary("binomial", (n, k) => Maths.Binomial(n, k, CancellationToken.None), null, table);

        // Easing.
        Limited("smooth", 1, 3, a => a.Length == 1
            ? Maths.SmoothStep(a[0])
            : a.Length == 2 ? double.NaN : Maths.SmoothStep(a[0], a[1], a[2]), table);
        // The easing entries accept one or three arguments; exactly two yields NaN, which, with no
        // complex form present, is returned as the value.
        Limited("smoother", 1, 3, a => a.Length == 1
            ? Maths.SmootherStep(a[0])
            : a.Length == 2 ? double.NaN : Maths.SmootherStep(a[0], a[1], a[2]), table);
        Limited("smoothest", 1, 3, a => a.Length == 1
            ? Maths.SmoothestStep(a[0])
            : a.Length == 2 ? double.NaN : Maths.SmoothestStep(a[0], a[1], a[2]), table);
        // logit and logistic pass 1 as the third argument of the Maths call, so a three-argument
        // form supplies its first, second and fourth.
        Limited("logit", 1, 3, a => a.Length == 1
            ? Maths.Logit(a[0])
            : a.Length == 2 ? double.NaN : Maths.Logit(a[0], a[1], 1d, a[2]), table);
        Limited("logistic", 1, 3, a => a.Length == 1
            ? Maths.Logistic(a[0])
            : a.Length == 2 ? double.NaN : Maths.Logistic(a[0], a[1], 1d, a[2]), table);

        // Polar notation has no real counterpart.
        table["cis"] = new("cis", 1, 1, _ => double.NaN, a => System.Numerics.Complex.Exp(System.Numerics.Complex.ImaginaryOne * a[0]));
        // cis and polar always return NaN as their real form, so CallNode always falls through to
        // the complex form: 'cis(0)' is 1 and 'polar(2, 0)' is 2, both as complex values.
        table["polar"] = new("polar", 2, 2, _ => double.NaN, a => a[0] * System.Numerics.Complex.Exp(System.Numerics.Complex.ImaginaryOne * a[1]));

        return table;
    }

    /// <summary>
    /// Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4; NaN and values
    /// outside the int range give 0 instead of being cast.
    /// </summary>
    static int Whole(double value) => double.IsNaN(value) || value < int.MinValue || value > int.MaxValue
        ? 0
        : (int)Math.Round(value);

    /// <summary>
    /// Parses numeric expressions by precedence climbing.
    /// </summary>
    sealed class ExpressionParser
    {
        /// <summary>
        /// Binding powers for precedence climbing, where a higher value binds tighter. The unary
        /// sign sits between multiplication and exponentiation, so '-2^2' parses as -(2^2) = -4
        /// while '-2*3' is (-2)*3.
        /// </summary>
        const int PowerAdditive = 10;
        const int PowerMultiplicative = 20;
        const int PowerUnary = 30;
        const int PowerExponent = 40;
        /// <summary>
        /// Factorial binds tightest, so '2^3!' is 2^(3!) = 64.
        /// </summary>
        const int PowerFactorial = 50;

        /// <summary>
        /// _view supplies Segment for literal look-ahead, while _body is the fragment list that the
        /// cursor _index walks.
        /// </summary>
        readonly Fragments _view;
        readonly Fragment[] _body;
        readonly bool _allowVariable;
        int _index;

        public ExpressionParser(Fragments view, bool allowVariable)
        {
            _view = view;
            _body = view.Body;
            _allowVariable = allowVariable;
        }

        public string? Error { get; private set; }

        public Fragment? ErrorAt { get; private set; }

        /// <summary>
        /// Only the first error is kept; later calls leave it in place. The return value is always
        /// false, so a call can end a return expression.
        /// </summary>
        bool Fail(string message, Fragment? at = null)
        {
            if (Error == null)
            {
                Error = message;
                ErrorAt = at;
            }

            return false;
        }

        /// <summary>
        /// Null once the cursor has passed the last fragment, which TryOperand reports as a missing
        /// value.
        /// </summary>
        Fragment? Current => _index < _body.Length ? _body[_index] : null;

        /// <summary>
        /// Parses from the lowest binding power and then requires that every fragment was consumed,
        /// so '3 4' fails at the '4'.
        /// </summary>
        public bool TryParse(out ExpressionNode root)
        {
            if (!TryParse(0, out root))
                return false;

            return _index >= _body.Length || Fail($"'{Current!.Text}' is not part of the expression.", Current);
        }

        /// <summary>
        /// Reads one operand, then keeps folding postfix and infix operators whose binding power is
        /// at least minimum into node; a weaker operator ends the loop and is left to a caller with
        /// a lower minimum.
        /// </summary>
        bool TryParse(int minimum, out ExpressionNode node)
        {
            if (!TryOperand(out node))
                return false;

            while (true)
            {
                // A superscript number touching its operand is an exponent, i.e. 'x²'.
                if (Current is NumberFragment raised && raised.Notation.HasFlag(NumberNotation.Superscript))
                {
                    // A superscript ends the loop when exponentiation binds too weakly in this
                    // context or when it does not touch the preceding fragment; in the latter case
                    // the leftover fragment fails the end check.
                    if (PowerExponent < minimum || _index == 0 || !_body[_index - 1].IsAdjacentTo(raised))
                        break;

                    // The superscript becomes the right side of a '^' node, integral when
                    // possible, so 'x²' is x^2.
                    var exponent = raised.IsIntegral
                        ? NumericValue.FromInteger(raised.Integral)
                        : NumericValue.FromReal(raised.Fractional);
                    node = new BinaryNode('^', node, new LiteralNode(exponent, raised), raised);
                    _index++;
                    continue;
                }

                // A variable following an operand multiplies it, i.e. '3x'.
                if (_allowVariable && Current is WordFragment variable && variable.Is("x", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Implicit multiplication by x binds like '*', so a context that accepts only
                    // tighter operators, such as the right side of '^', leaves the x alone.
                    if (PowerMultiplicative < minimum)
                        break;

                    // The factor is parsed one step above multiplicative power, so it takes
                    // tighter operators attached to x: '3x²' is 3·(x²) and '3x + 1' is (3·x) + 1.
                    if (!TryParse(PowerMultiplicative + 1, out var factor))
                        return false;

                    node = new BinaryNode('*', node, factor, variable);
                    continue;
                }

                if (Current is not SymbolFragment symbol)
                    break;

                // Symbols with no infix meaning have power 0 and end the loop, as does any
                // operator weaker than the current context.
                int power = InfixPower(symbol.Symbol);
                if (power < minimum || power == 0)
                    break;

                _index++;
                // '!' is postfix, so it wraps the current node without reading a right operand:
                // '3!' becomes a FactorialNode over 3.
                if (symbol.Symbol == '!')
                {
                    node = new FactorialNode(node, symbol);
                    continue;
                }

                // Exponentiation associates to the right.
                int next = symbol.Symbol == '^' ? power : power + 1;
                // '^' re-enters at its own power, so '2^3^2' is 2^(3^2) = 512; other operators use
                // power + 1, so '8-3-2' folds left to (8-3)-2 = 3.
                if (!TryParse(next, out var right))
                    return false;

                node = new BinaryNode(symbol.Symbol, node, right, symbol);
            }

            return true;
        }

        /// <summary>
        /// Tries in order: a sign prefix, a bracketed group, the variable, a literal that begins
        /// with a word, a function call, and finally any other literal.
        /// </summary>
        bool TryOperand(out ExpressionNode node)
        {
            node = null!;
            var current = Current;
            if (current == null)
                return Fail("The expression ends where a value was expected.");

            // A sign applies to everything binding tighter than unary, so '-x^2' negates the
            // square; a '+' parses its operand but adds no node.
            if (IsSign(current, out double sign))
            {
                _index++;
                if (!TryParse(PowerUnary, out node))
                    return false;

                if (sign < 0d)
                    node = new NegationNode(node, current);

                return true;
            }

            if (current is BracketFragment bracket && bracket.IsOpening)
                return TryBracketed(bracket, out node);

            // A word is first checked as the start of a literal, since 'i' begins a complex
            // literal; only when no literal reads is it treated as a function call.
            if (current is WordFragment word)
            {
                if (_allowVariable && word.Is("x", StringComparison.InvariantCultureIgnoreCase))
                {
                    node = new VariableNode(word);
                    _index++;
                    return true;
                }

                // A word which does not begin a value names a function.
                if (!IsLiteralAt())
                    return TryCall(word, out node);
            }

            return TryLiteral(out node);
        }

        /// <summary>
        /// The interior is parsed by a separate parser that must consume it completely; that
        /// parser's error is copied into this one.
        /// </summary>
        bool TryBracketed(BracketFragment open, out ExpressionNode node)
        {
            node = null!;
            if (open.Partner == null)
                return Fail("This bracket is never closed.", open);

            var inner = new ExpressionParser(open.Interior, _allowVariable);
            if (!inner.TryParse(out node))
                return Fail(inner.Error!, inner.ErrorAt);

            // The cursor then moves to the partner and one past it, skipping anything this body
            // holds between the two brackets.
            while (_index < _body.Length && !ReferenceEquals(_body[_index], open.Partner))
                _index++;

            _index++;
            return true;
        }

        /// <summary>
        /// A trial run of TryLiteral: the cursor is restored either way, and on failure its
        /// recorded error is cleared so the call path can report its own message.
        /// </summary>
        bool IsLiteralAt()
        {
            int index = _index;
            bool literal = TryLiteral(out _);
            _index = index;
            if (!literal)
            {
                Error = null;
                ErrorAt = null;
            }

            return literal;
        }

        bool TryCall(WordFragment name, out ExpressionNode node)
        {
            node = null!;
            // Unknown names fail before any bracket checks, so 'foo(1)' reports 'foo' rather than
            // its arguments.
            if (!Functions.TryGetValue(name.Text, out var function))
                return Fail($"'{name.Text}' is not a known function.", name);

            // The fragment after the name is taken from NextMeaningful rather than the body, and
            // it must be an opening bracket.
            if (name.NextMeaningful is not BracketFragment bracket || !bracket.IsOpening)
                return Fail($"'{name.Text}' must be followed by its arguments in brackets.", name);

            if (bracket.Partner == null)
                return Fail("This bracket is never closed.", bracket);

            // A single empty part means the call has no arguments, as in 'f()'; otherwise every
            // part must hold an expression, so 'max(1,,2)' fails on argument 2.
            var parts = bracket.Interior.Split(',');
            var arguments = parts.Length == 1 && parts[0].Body.Length == 0
                ? new ExpressionNode[0]
                : new ExpressionNode[parts.Length];

            for (int i = 0; i < arguments.Length; i++)
            {
                if (parts[i].Body.Length == 0)
                    return Fail($"Argument {i + 1} of '{name.Text}' is empty.", bracket);

                // Each argument gets its own parser with the same variable rule, so 'sin(2x)'
                // parses in functions while in plain expressions the 'x' fails.
                var parser = new ExpressionParser(parts[i], _allowVariable);
                if (!parser.TryParse(out arguments[i]))
                    return Fail(parser.Error!, parser.ErrorAt);
            }

            // The count is checked after parsing, so a parse error inside an argument is reported
            // before a wrong count.
            if (arguments.Length < function.Minimum || arguments.Length > function.Maximum)
                return Fail(function.Arity(), name);

            node = new CallNode(function, arguments, name);
            // As in TryBracketed, the cursor then skips to the closing bracket and past it.
            while (_index < _body.Length && !ReferenceEquals(_body[_index], bracket.Partner))
                _index++;

            _index++;
            return true;
        }

        /// <summary>
        /// Tries segments of three, two and one fragments from the cursor and takes the first that
        /// reads; within each length an angle is tried before a plain number and then a complex
        /// number.
        /// </summary>
        bool TryLiteral(out ExpressionNode node)
        {
            node = null!;
            int remaining = _body.Length - _index;

            // The longest reading wins, i.e. '-3 rad' over '-3'.
            for (int count = Math.Min(3, remaining); count >= 1; count--)
            {
                // For '3 rad' the two-fragment segment reads as an angle, so the literal covers
                // both fragments; '5i' reads as a complex literal at length two.
                var segment = _view.Segment(_body[_index], _body[_index + count - 1]);
                var angle = Angle(segment);
                if (angle.Success)
                {
                    node = new LiteralNode(NumericValue.FromAngle(angle.Value), _body[_index]);
                    _index += count;
                    return true;
                }

                // A single number fragment becomes an integer literal when integral and a real one
                // otherwise, so '4' stays whole and '4.5' is real.
                if (count == 1 && _body[_index] is NumberFragment number)
                {
                    var value = number.IsIntegral
                        ? NumericValue.FromInteger(number.Integral)
                        : NumericValue.FromReal(number.Fractional);
                    node = new LiteralNode(value, number);
                    _index++;
                    return true;
                }

                var complex = Complex(segment);
                if (complex.Success)
                {
                    node = new LiteralNode(NumericValue.FromComplex(complex.Value), _body[_index]);
                    _index += count;
                    return true;
                }
            }

            // No length matched, so the error points at the fragment under the cursor.
            return Fail($"'{Current!.Text}' is not a value.", Current);
        }

        /// <summary>
        /// '%' groups with multiplication and is evaluated as modulo by BinaryNode; '·', '×' and
        /// '÷' are accepted alongside '*' and '/'.
        /// </summary>
        static int InfixPower(char symbol) => symbol switch
        {
            '+' or '-' => PowerAdditive,
            '%' or '*' or '/' or '·' or '×' or '÷' => PowerMultiplicative,
            '^' => PowerExponent,
            '!' => PowerFactorial,
            _ => 0,
        };
    }

    /// <summary>
    /// Turns a parsed expression with a variable into a function, either exactly or as code.
    /// </summary>
    sealed class FunctionBuilder
    {
        /// <summary>
        /// Characters whose presence shows that formatted text already reads as a real rather than
        /// an integer.
        /// </summary>
        static readonly char[] RealMarks = { '.', 'E', 'e' };

        public string? Error { get; private set; }

        public Fragment? ErrorAt { get; private set; }

        /// <summary>
        /// Whether the failure rules out any other conversion.
        /// </summary>
        public bool Fatal { get; private set; }

        /// <summary>
        /// Every recorded failure is fatal. A lowering step that returns false without calling Fail
        /// only means no exact function object applies, which leaves code generation open.
        /// </summary>
        bool Fail(string message, Fragment? at)
        {
            if (Error == null)
            {
                Error = message;
                ErrorAt = at;
                Fatal = true;
            }

            return false;
        }

        /// <summary>
        /// Maps an expression tree onto function objects: variable-free subtrees become
        /// ScalarFunction, the variable a LinearFunction with 1 and 0, and negations, binary
        /// operators and known calls combine their lowered children. Factorial nodes and other
        /// calls return false without an error.
        /// </summary>
        public bool TryLower(ExpressionNode node, out Function function)
        {
            function = null!;
            if (!node.HasVariable)
                return TryConstant(node, out function);

            if (node is VariableNode)
            {
                function = new LinearFunction(1d, 0d);
                return true;
            }

            if (node is NegationNode negation)
            {
                if (!TryLower(negation.Operand, out var operand))
                    return false;

                function = Negate(operand);
                return true;
            }

            if (node is BinaryNode binary)
                return TryLowerBinary(binary, out function);

            return node is CallNode call && TryLowerCall(call, out function);
        }

        bool TryConstant(ExpressionNode node, out Function function)
        {
            function = null!;
            if (!TryRealise(node, out double value))
                return false;

            function = new ScalarFunction(value);
            return true;
        }

        /// <summary>
        /// Evaluates a variable-free subtree once; the value is converted through TryAsReal first,
        /// and a complex value counts only when its imaginary part is exactly zero.
        /// </summary>
        bool TryRealise(ExpressionNode node, out double value)
        {
            value = 0d;
            var state = new Valuation(CancellationToken.None);
            if (!node.TryEvaluate(state, out var result))
                return Fail(state.Error!, state.ErrorAt);

            if (result.TryAsReal(out value))
                return true;

            // A complex value without an imaginary part is still real.
            if (result.Kind == NumericKind.Complex && result.Complex.Imaginary == 0d)
            {
                value = result.Complex.Real;
                return true;
            }

            // Any other value, such as the πi of 'ln(-1)' in 'x + ln(-1)', is a fatal error
            // anchored at that subtree.
            return Fail("A function cannot contain complex values.", node.Anchor);
        }

        bool TryLowerBinary(BinaryNode node, out Function function)
        {
            function = null!;
            // Both sides are lowered before the operator is looked at, so even an operator without
            // a lowering, like '%', has its operands checked; its false result below is not fatal.
            if (!TryLower(node.Left, out var left))
                return false;

            if (!TryLower(node.Right, out var right))
                return false;

            switch (node.Operation)
            {
                case '+':
                    function = left + right;
                    return true;
                case '-':
                    function = left - right;
                    return true;
                case '*':
                case '·':
                case '×':
                    function = left * right;
                    return true;
                // Division by a nonzero constant becomes multiplication by the reciprocal, so
                // 'x/4' is x times 0.25; division by zero or by anything non-constant keeps a
                // DivisionFunction.
                case '/':
                case '÷':
                    // Division by a constant becomes multiplication by its reciprocal.
                    if (right is ScalarFunction divisor && divisor.A != 0d)
                        function = left * (Function)new ScalarFunction(1d / divisor.A);
                    else
                        function = new DivisionFunction(left, right);
                    return true;
                case '^':
                    return TryLowerPower(left, right, out function);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only a constant exponent gets special treatment: 0 gives 1, 1 gives the basis, -1 gives
        /// one over the basis, and whole exponents 2 to 8 expand polynomials. Everything else
        /// becomes an ExponentiationFunction, so lowering a power always succeeds.
        /// </summary>
        static bool TryLowerPower(Function basis, Function exponent, out Function function)
        {
            function = null!;
            if (exponent is ScalarFunction constant)
            {
                double power = constant.A;
                // A zero power gives the constant 1 whatever the basis.
                if (power == 0d)
                {
                    function = new ScalarFunction(1d);
                    return true;
                }

                if (power == 1d)
                {
                    function = basis;
                    return true;
                }

                if (power == -1d)
                {
                    // The numerator 1d is cast to a Function so it can be divided by the basis.
                    function = new DivisionFunction((Function)1d, basis);
                    return true;
                }

                // Small whole powers of polynomials expand into polynomials.
                if (basis is IPolynomial polynomial && power == Math.Floor(power) && power >= 2d && power <= 8d)
                {
                    // A polynomial with c coefficients raised to n has n·(c - 1) + 1 coefficients;
                    // the limit of 17 lets a quadratic reach the 8th power (17) but sends a cubic
                    // to the 6th (19) to ExponentiationFunction.
                    var factors = PowerFactors(polynomial.Coefficients, (int)power);
                    if (factors.Length <= 17)
                    {
                        function = PolynomialFunction.FromFactors(factors);
                        return true;
                    }
                }
            }

            function = new ExponentiationFunction(basis, exponent);
            return true;
        }

        bool TryLowerCall(CallNode node, out Function function)
        {
            function = null!;
            // All arguments are lowered first, and any argument that cannot be lowered makes the
            // whole call non-lowerable.
            var arguments = new Function[node.Arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
                if (!TryLower(node.Arguments[i], out arguments[i]))
                    return false;

            // The switch sees the table's lowercase names, so 'SIN(x)' lowers like 'sin(x)'.
            // Functions not listed, such as 'sqrt', return false and are compiled as code.
            switch (node.Function.Name)
            {
                case "sin":
                    // Sine, cosine and tangent go through Periodic, which folds an affine argument
                    // into the wave: when the argument lowers to a LinearFunction with A = 2 and B
                    // = 3, the wave is built from slope 2 and the negated intercept -3.
                    function = Periodic(arguments[0], (slope, intercept) => new SineFunction(1d, slope, -intercept, 0d, 0d));
                    return true;
                case "cos":
                    function = Periodic(arguments[0], (slope, intercept) => new CosineFunction(1d, slope, -intercept, 0d));
                    return true;
                case "tan":
                    function = Periodic(arguments[0], (slope, intercept) => new TangentFunction(1d, slope, -intercept, 0d));
                    return true;
                case "abs":
                case "abz":
                    // A single argument is paired with a zero constant for AbsoluteFunction.
                    if (arguments.Length == 1)
                    {
                        function = new AbsoluteFunction(arguments[0], new ScalarFunction(0d));
                        return true;
                    }

                    return false;
                case "ln":
                    return TryLowerLogarithm(Math.E, arguments[0], out function);
                case "log2":
                    return TryLowerLogarithm(2d, arguments[0], out function);
                case "log10":
                    return TryLowerLogarithm(10d, arguments[0], out function);
                case "log":
                    if (arguments.Length == 1)
                        return TryLowerLogarithm(Math.E, arguments[0], out function);

                    // With two arguments the base must lower to a constant, so 'log(x, 2)' lowers
                    // while 'log(x, x)' returns false and is compiled as code.
                    return arguments[1] is ScalarFunction logBase && TryLowerLogarithm(logBase.A, arguments[0], out function);
                case "exp":
                    // 'exp(u)' is e raised to u, without the affine folding that the waves and
                    // logarithms get.
                    function = new ExponentiationFunction(new ScalarFunction(Math.E), arguments[0]);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A non-linear argument is chained into the plain wave built with slope 1 and intercept 0,
        /// so sin(x²) chains the sine with the lowered x².
        /// </summary>
        static Function Periodic(Function argument, Func<double, double, Function> wave)
        {
            if (TryAffine(argument, out double slope, out double intercept))
                return wave(slope, intercept);

            return new ChainFunction(wave(1d, 0d), argument);
        }

        /// <summary>
        /// Bases that are not positive, equal 1, are NaN or are infinite have no logarithm object
        /// and return false, leaving code generation to try.
        /// </summary>
        static bool TryLowerLogarithm(double @base, Function argument, out Function function)
        {
            function = null!;
            if (@base <= 0d || @base == 1d || double.IsNaN(@base) || double.IsInfinity(@base))
                return false;

            if (TryAffine(argument, out double slope, out double intercept) && slope != 0d)
            {
                // For an affine argument a·x + b the two values passed are the x where the
                // argument equals 0 and where it equals 1: ln(2x + 4) gives -4/2 = -2 and (1 -
                // 4)/2 = -1.5.
                function = new LogarithmFunction(@base, -intercept / slope, (1d - intercept) / slope);
                return true;
            }

            // A zero slope or a non-linear argument chains the plain logarithm, built with 0 and
            // 1, with the argument.
            function = new ChainFunction(new LogarithmFunction(@base, 0d, 1d), argument);
            return true;
        }

        /// <summary>
        /// Only a LinearFunction counts as affine; any other function reports false with both
        /// outputs zero.
        /// </summary>
        static bool TryAffine(Function function, out double slope, out double intercept)
        {
            if (function is LinearFunction linear)
            {
                slope = linear.A;
                intercept = linear.B;
                return true;
            }

            slope = 0d;
            intercept = 0d;
            return false;
        }

        /// <summary>
        /// The product is formed first in case the multiplication operator simplifies it; if it
        /// remains a MultiplicationFunction, the NegativeFunction wrapper is used instead.
        /// </summary>
        static Function Negate(Function function)
        {
            var product = (Function)new ScalarFunction(-1d) * function;

            // A product which did not simplify reads better as a negation.
            if (product is MultiplicationFunction)
                return new NegativeFunction(function);

            return product;
        }

        /// <summary>
        /// Starts from the constant polynomial 1 and convolves it with the factors exponent times,
        /// so [1, 1] squared gives [1, 2, 1].
        /// </summary>
        static double[] PowerFactors(double[] factors, int exponent)
        {
            double[] result = { 1d };
            for (int i = 0; i < exponent; i++)
                result = PolynomialFunction.Convolve(result, factors);

            return result;
        }

        /// <summary>
        /// Starts at context 0, so the outermost expression is never wrapped in parentheses.
        /// </summary>
        public bool TryCode(ExpressionNode node, out string code) => TryCode(node, 0, out code);

        /// <summary>
        /// context is the binding power the surrounding code requires, and a weaker subexpression
        /// is wrapped in parentheses. Variable-free subtrees are evaluated and printed as a single
        /// number instead of being reproduced.
        /// </summary>
        bool TryCode(ExpressionNode node, int context, out string code)
        {
            code = null!;
            if (!node.HasVariable)
            {
                if (!TryRealise(node, out double constant))
                    return false;

                code = FormatReal(constant);
                return true;
            }

            if (node is VariableNode)
            {
                code = "x";
                return true;
            }

            if (node is NegationNode negation)
            {
                // The operand is coded at 26, so a nested negation gets parentheses, giving
                // '-(-x)' for '--x'; the negation itself is wrapped only when the context exceeds
                // 25.
                if (!TryCode(negation.Operand, 26, out var operand))
                    return false;

                code = "-" + operand;
                if (25 < context)
                    code = "(" + code + ")";

                return true;
            }

            if (node is BinaryNode binary)
            {
                if (binary.Operation == '^')
                {
                    // Powers are printed as 'pow(a, b)', whose own brackets delimit the operands,
                    // so both sides are coded at context 0.
                    if (!TryCode(binary.Left, 0, out var basis))
                        return false;

                    if (!TryCode(binary.Right, 0, out var exponent))
                        return false;

                    // Powers of e read as exponentials.
                    if (!binary.Left.HasVariable && TryRealise(binary.Left, out double value) && value == Math.E)
                        code = $"exp({exponent})";
                    else
                        code = $"pow({basis}, {exponent})";

                    return true;
                }

                // Left operands use the operator's power and right operands one more, so 'x - (x +
                // 1)' keeps its brackets while '(x - 1) + x' prints as 'x - 1 + x'.
                int power = Power(binary.Operation);
                if (!TryCode(binary.Left, power, out var left))
                    return false;

                if (!TryCode(binary.Right, power + 1, out var right))
                    return false;

                // Unicode operators are spelled with their ASCII equivalents, so 'x × 2' is
                // written 'x * 2'.
                code = $"{left} {Spelling(binary.Operation)} {right}";
                if (power < context)
                    code = "(" + code + ")";

                return true;
            }

            if (node is FactorialNode factorial)
            {
                // A factorial operator is printed in call form, so 'x!' becomes 'factorial(x)'.
                if (!TryCode(factorial.Operand, 0, out var operand))
                    return false;

                code = $"factorial({operand})";
                return true;
            }

            if (node is CallNode call)
            {
                string name = call.Function.Name;
                // cis and polar only produce complex values, so meeting them here is fatal.
                if (name == "cis" || name == "polar")
                    return Fail($"'{name}' produces complex values, which a function cannot.", call.Anchor);

                // Other calls are printed by name with each argument coded at context 0, e.g.
                // 'sqrt(x + 1)'.
                var builder = new StringBuilder(name);
                builder.Append('(');
                for (int i = 0; i < call.Arguments.Length; i++)
                {
                    if (i > 0)
                        builder.Append(", ");

                    if (!TryCode(call.Arguments[i], 0, out var argument))
                        return false;

                    builder.Append(argument);
                }

                builder.Append(')');
                code = builder.ToString();
                return true;
            }

            // Any other node kind has no code form, which is fatal.
            return Fail("The notation could not be converted into a function.", node.Anchor);
        }

        /// <summary>
        /// Mirrors the parser's additive and multiplicative powers; '^' is printed as pow above and
        /// never comes here.
        /// </summary>
        static int Power(char operation) => operation is '+' or '-' ? 10 : 20;

        static char Spelling(char operation) => operation switch
        {
            '·' or '×' => '*',
            '÷' => '/',
            _ => operation,
        };

        /// <summary>
        /// Produces text that reads back as the same double: NaN and the infinities become
        /// divisions, whole values within ±2^53 are printed as integers, so 3 gives '3', and
        /// anything else uses round-trip formatting.
        /// </summary>
        static string FormatReal(double value)
        {
            if (double.IsNaN(value))
                return "(0.0 / 0.0)";

            if (double.IsPositiveInfinity(value))
                return "(1.0 / 0.0)";

            if (double.IsNegativeInfinity(value))
                return "(-1.0 / 0.0)";

            // Whole numbers within the exact range of a double are written as integers.
            if (value == Math.Floor(value) && Math.Abs(value) <= 9007199254740992d)
                return ((long)value).ToString(CultureInfo.InvariantCulture);

            // The 'R' text is parsed back to verify it and G17 is used when it does not
            // round-trip; 0.1 gives '0.1'.
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            if (double.Parse(text, CultureInfo.InvariantCulture) != value)
                text = value.ToString("G17", CultureInfo.InvariantCulture);

            // A real needs a decimal mark so that it is not read as an integer.
            if (text.IndexOfAny(RealMarks) < 0)
                text += ".0";

            return text;
        }
    }

    /// <summary>
    /// The state of an evaluation, with an optional value for the variable.
    /// </summary>
    sealed class Valuation
    {
        /// <summary>
        /// Without a variable, evaluating a VariableNode fails.
        /// </summary>
        public Valuation(CancellationToken token)
        {
            Token = token;
        }

        public Valuation(NumericValue variable, CancellationToken token)
        {
            Variable = variable;
            HasVariable = true;
            Token = token;
        }

        public CancellationToken Token { get; }

        public bool HasVariable { get; }

        public NumericValue Variable { get; }

        public string? Error { get; private set; }

        public Fragment? ErrorAt { get; private set; }

        /// <summary>
        /// Keeps only the first error and always returns false, like the parser's Fail.
        /// </summary>
        public bool Fail(string message, Fragment? at = null)
        {
            if (Error == null)
            {
                Error = message;
                ErrorAt = at;
            }

            return false;
        }
    }

    /// <summary>
    /// A node of a parsed expression.
    /// </summary>
    abstract class ExpressionNode
    {
        /// <summary>
        /// Anchor is the fragment an evaluation error points at, such as the literal, the operator
        /// symbol or the function name.
        /// </summary>
        protected ExpressionNode(Fragment anchor)
        {
            Anchor = anchor;
        }

        /// <summary>
        /// The fragment which errors point at.
        /// </summary>
        public Fragment Anchor { get; }

        /// <summary>
        /// HasVariable decides whether FunctionBuilder can evaluate a subtree into a constant.
        /// </summary>
        public abstract bool HasVariable { get; }

        public abstract bool TryEvaluate(Valuation state, out NumericValue value);
    }

    sealed class LiteralNode : ExpressionNode
    {
        public LiteralNode(NumericValue value, Fragment anchor) : base(anchor)
        {
            Value = value;
        }

        public NumericValue Value { get; }

        public override bool HasVariable => false;

        public override bool TryEvaluate(Valuation state, out NumericValue value)
        {
            value = Value;
            return true;
        }
    }

    sealed class VariableNode : ExpressionNode
    {
        public VariableNode(WordFragment anchor) : base(anchor)
        {
        }

        public override bool HasVariable => true;

        /// <summary>
        /// Without a variable in the state the value is left at its default and the failure names
        /// 'x'.
        /// </summary>
        public override bool TryEvaluate(Valuation state, out NumericValue value)
        {
            value = state.Variable;
            return state.HasVariable || state.Fail("'x' has no value in this expression.", Anchor);
        }
    }

    sealed class NegationNode : ExpressionNode
    {
        public NegationNode(ExpressionNode operand, Fragment anchor) : base(anchor)
        {
            Operand = operand;
        }

        public ExpressionNode Operand { get; }

        public override bool HasVariable => Operand.HasVariable;

        public override bool TryEvaluate(Valuation state, out NumericValue value)
        {
            if (!Operand.TryEvaluate(state, out value))
                return false;

            value = NumericValue.Negate(value);
            return true;
        }
    }

    sealed class BinaryNode : ExpressionNode
    {
        public BinaryNode(char operation, ExpressionNode left, ExpressionNode right, Fragment anchor) : base(anchor)
        {
            Operation = operation;
            Left = left;
            Right = right;
        }

        public char Operation { get; }

        public ExpressionNode Left { get; }

        public ExpressionNode Right { get; }

        public override bool HasVariable => Left.HasVariable || Right.HasVariable;

        /// <summary>
        /// Cancellation is checked at each binary node, so a long operator chain can be stopped
        /// between steps; a cancelled token throws rather than producing a failure.
        /// </summary>
        public override bool TryEvaluate(Valuation state, out NumericValue value)
        {
            value = default;
            state.Token.ThrowIfCancellationRequested();

            // The left side is evaluated before the right, so its error wins when both would fail.
            if (!Left.TryEvaluate(state, out var left))
                return false;

            if (!Right.TryEvaluate(state, out var right))
                return false;

            bool success;
            string? error;
            // Each operator delegates to a NumericValue routine, which decides the result kind and
            // supplies its own error message.
            switch (Operation)
            {
                case '+':
                    success = NumericValue.TryAdd(left, right, out value, out error);
                    break;
                case '-':
                    success = NumericValue.TrySubtract(left, right, out value, out error);
                    break;
                case '*':
                case '·':
                case '×':
                    success = NumericValue.TryMultiply(left, right, out value, out error);
                    break;
                case '/':
                case '÷':
                    success = NumericValue.TryDivide(left, right, out value, out error);
                    break;
                case '%':
                    success = NumericValue.TryModulo(left, right, out value, out error);
                    break;
                case '^':
                    success = NumericValue.TryPower(left, right, out value, out error);
                    break;
                default:
                    return state.Fail($"'{Operation}' is not an operator.", Anchor);
            }

            // The operator's symbol anchors any arithmetic error.
            return success || state.Fail(error!, Anchor);
        }
    }

    sealed class FactorialNode : ExpressionNode
    {
        public FactorialNode(ExpressionNode operand, Fragment anchor) : base(anchor)
        {
            Operand = operand;
        }

        public ExpressionNode Operand { get; }

        public override bool HasVariable => Operand.HasVariable;

        public override bool TryEvaluate(Valuation state, out NumericValue value)
        {
            value = default;
            if (!Operand.TryEvaluate(state, out var operand))
                return false;

            // The evaluation's token is passed into NumericValue.TryFactorial, and a failure is
            // anchored at the '!' symbol.
            return NumericValue.TryFactorial(operand, state.Token, out value, out var error) || state.Fail(error!, Anchor);
        }
    }

    sealed class CallNode : ExpressionNode
    {
        public CallNode(Builtin function, ExpressionNode[] arguments, WordFragment anchor) : base(anchor)
        {
            Function = function;
            Arguments = arguments;
        }

        public Builtin Function { get; }

        public ExpressionNode[] Arguments { get; }

        /// <summary>
        /// True when any argument mentions x.
        /// </summary>
        public override bool HasVariable => Arguments.Any(argument => argument.HasVariable);

        public override bool TryEvaluate(Valuation state, out NumericValue value)
        {
            value = default;
            state.Token.ThrowIfCancellationRequested();

            var values = new NumericValue[Arguments.Length];
            for (int i = 0; i < values.Length; i++)
                if (!Arguments[i].TryEvaluate(state, out values[i]))
                    return false;

            return TryInvoke(values, state.Token, out value, out var error) || state.Fail(error!, Anchor);
        }

        /// <summary>
        /// Chooses between the real and complex forms: real arguments go to Real first, and only a
        /// NaN from a function that also has a complex form moves on; any complex argument goes
        /// straight to the complex form.
        /// </summary>
        bool TryInvoke(NumericValue[] arguments, CancellationToken token, out NumericValue value, out string? error)
        {
            value = default;
            error = null;

            // A one-argument factorial bypasses the table so NumericValue handles it with the
            // evaluation's token.
            if (Function.Name == "factorial" && arguments.Length == 1)
                return NumericValue.TryFactorial(arguments[0], token, out value, out error);

            bool complex = arguments.Any(argument => argument.Kind == NumericKind.Complex);
            if (!complex)
            {
                var reals = new double[arguments.Length];
                for (int i = 0; i < arguments.Length; i++)
                    if (!arguments[i].TryAsReal(out reals[i]))
                    {
                        error = $"Argument {i + 1} of '{Function.Name}' is not a plain number.";
                        return false;
                    }

                double result = Function.Real(reals);

                // A real function which fails may still have a complex answer, i.e. 'sqrt(-1)'.
                if (!double.IsNaN(result) || Function.Complex == null)
                {
                    // 'ln(-1)' gives NaN from Math.Log and is re-evaluated as Complex.Log(-1) =
                    // πi, whereas 'floor' has no complex form, so a NaN from it is returned as the
                    // value.
                    value = NumericValue.FromReal(result);
                    return true;
                }
            }

            // Reached with a complex argument or with a NaN real result; a function without a
            // complex form fails here, so 'floor(2i)' is an error.
            if (Function.Complex == null)
            {
                error = $"'{Function.Name}' is not defined for complex numbers.";
                return false;
            }

            // Real arguments are widened to complex numbers with a zero imaginary part, so 'pow(2,
            // i)' mixes both kinds.
            var numbers = new Complex[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i].Kind == NumericKind.Complex)
                    numbers[i] = arguments[i].Complex;
                else if (arguments[i].TryAsReal(out double real))
                    numbers[i] = new Complex(real, 0d);
                else
                {
                    error = $"Argument {i + 1} of '{Function.Name}' is not a number.";
                    return false;
                }
            }

            value = NumericValue.FromComplex(Function.Complex(numbers));
            return true;
        }
    }

    #endregion

    #region Gradient

    /// <summary>
    /// Spellings mapped onto Space3 values; Grips consults them only for arguments made of a single
    /// word.
    /// </summary>
    static readonly Dictionary<string, Space3> GradientSpaces = new(StringComparer.OrdinalIgnoreCase)
    {
        { "rgb", Space3.Rgb }, { "srgb", Space3.Rgb },
        { "lrgb", Space3.RgbLinear }, { "linrgb", Space3.RgbLinear }, { "linear rgb", Space3.RgbLinear },
        { "cmy", Space3.Cmy }, { "hsv", Space3.Hsv }, { "hsl", Space3.Hsl }, { "hsp", Space3.Hsp },
        { "xyz", Space3.Xyz }, { "yxy", Space3.Yxy }, { "lab", Space3.Lab }, { "oklab", Space3.Oklab },
    };

    /// <summary>
    /// Spellings mapped onto Progression values, several being aliases such as 'direct' for
    /// Immediate and 'global' for Gaussian.
    /// </summary>
    static readonly Dictionary<string, Progression> GradientProgressions = new(StringComparer.OrdinalIgnoreCase)
    {
        { "immediate", Progression.Immediate }, { "direct", Progression.Immediate },
        { "nearest", Progression.Nearest },
        { "linear", Progression.Linear },
        { "smooth", Progression.Smooth }, { "cubic", Progression.Cubic },
        { "cyclic", Progression.Cyclic }, { "cyclical", Progression.Cyclic },
        { "gaussian", Progression.Gaussian }, { "global", Progression.Gaussian },
    };

    /// <summary>
    /// Reads gradient notation, either one of the <see cref="StandardGradients"/> or a list of colours
    /// with an optional colour space, progression and domain.
    /// </summary>
    /// <remarks>
    /// Colours without parameters are distributed evenly. Either every colour carries a parameter or
    /// none of them do. A colour is told from its parameter by a colon, i.e. '0.2: #613feb'.
    /// </remarks>
    public static Result<Gradient> Gradient(Fragments view)
    {
        if (Defective<Gradient>(view, out var outcome))
            return outcome!;

        var body = view.Reduced;

        // The domain rides on the end, i.e. '#613feb, #68dd40 from 0.25 to 0.75'.
        var edges = body.Find(fragment => fragment is WordFragment { } word && word.Is("from", StringComparison.InvariantCultureIgnoreCase));
        // The word 'from' separates the colours from the domain; a second 'from' is reported at
        // its own position.
        if (edges.Length > 1)
            return Fail<Gradient>(view, edges[1], "A gradient takes only one domain.");

        // Everything before 'from' is read as the colours, and the domain is only read when that
        // part succeeded.
        var grips = edges.Length == 0 ? body : body.Before(edges[0]);
        var gradient = Grips(view, grips);
        if (!gradient.Success || edges.Length == 0)
            return gradient;

        return Remapped(view, gradient.Value, body.After(edges[0]));
    }

    /// <summary>
    /// Reads the part of a gradient before any domain, either a name from
    /// <see cref="StandardGradients"/> or a list of colours.
    /// </summary>
    static Result<Gradient> Grips(Fragments view, Fragments body)
    {
        var inner = body.InnerContent;
        if (inner.Body.Length == 0)
            return Fail<Gradient>(view, "Expected a gradient name, or a list of colours.");

        // Arguments are separated by commas; each is a space name, a progression name, or a colour
        // with an optional 'parameter:' prefix.
        var arguments = inner.Split(',');

        // A single argument may name a standard gradient.
        if (arguments.Length == 1)
        {
            // Only a single argument can name a standard gradient; when the name is unknown, that
            // argument is read as a lone colour below.
            var standard = Grasshopper2.Types.Colour.StandardGradients.GetStandardGradient(inner.Coverage().Trim());
            if (standard != null)
                return Succeed(view, standard);
        }

        // Defaults apply when no space or progression is named: RGB with linear progression.
        var space = Space3.Rgb;
        var progression = Progression.Linear;
        bool namedSpace = false;
        bool namedProgression = false;
        var remaining = new List<GradientGrip>();

        // Either every colour carries a parameter or none of them do, as the first colour decides.
        bool? parametrised = null;

        foreach (var argument in arguments)
        {
            var fragments = argument.Reduced;
            if (fragments.Body.Length == 0)
                return Fail<Gradient>(view, "A gradient has no empty arguments.");

            var word = fragments.Body.Length == 1 ? fragments.Body[0] as WordFragment : null;
            // A single-word argument naming a space is consumed before any colour reading, so the
            // space can appear anywhere in the list; naming two is an error.
            if (word != null && GradientSpaces.TryGetValue(word.Text, out var value))
            {
                if (namedSpace)
                    return Fail<Gradient>(view, word, "A gradient has only one colour space.");

                space = value;
                namedSpace = true;
                continue;
            }

            if (word != null && GradientProgressions.TryGetValue(word.Text, out var option))
            {
                if (namedProgression)
                    return Fail<Gradient>(view, word, "A gradient has only one progression.");

                progression = option;
                namedProgression = true;
                continue;
            }

            double parameter = 0d;
            // A ':' separates a parameter from its colour, so '0.2: #613feb' gives parameter 0.2
            // and reads the colour after the colon.
            var split = fragments.Find(fragment => fragment is SymbolFragment { Symbol: ':' });
            if (split.Length != 0)
            {
                var number = Number(fragments.Before(split[0]));
                if (!number.Success)
                    return number.WithValue<Gradient>(null!);

                parameter = number.Value;
                fragments = fragments.After(split[0]);
            }

            if (parametrised == null)
                parametrised = split.Length != 0;
            else if (parametrised != (split.Length != 0))
            {
                const string mixed = "Either every colour in a gradient carries a parameter, or none of them do.";
                return fragments.Body.Length == 0
                    ? Fail<Gradient>(view, mixed)
                    : Fail<Gradient>(view, fragments.Body[0], mixed);
            }

            // Colour names here are read without fuzzy correction, since Colour is called with its
            // default.
            var result = Colour(fragments);
            if (!result.Success)
                return result.WithValue<Gradient>(null!);

            remaining.Add(new GradientGrip(parameter, result.Value));
        }

        // A list made only of space or progression names holds no colours and fails here.
        if (remaining.Count == 0)
            return Fail<Gradient>(view, "A gradient needs at least one colour.");

        // Colours without parameters are distributed evenly.
        if (parametrised == false && remaining.Count > 1)
        {
            // Without parameters colours are spread at i / (n - 1), so three colours sit at 0, 0.5
            // and 1; a single colour keeps parameter 0.
            for (int i = 0; i < remaining.Count; i++)
                remaining[i] = remaining[i].WithParameter(i / (remaining.Count - 1d));
        }

        // The grips are sorted with their default comparison before the gradient is built.
        remaining.Sort();

        return Succeed(view, (Gradient)new GripGradient(progression, space, remaining.ToArray()));
    }

    /// <summary>
    /// Reads the domain after the colours, i.e. 'from 0 to 1'. Either limit may be bound by automatic
    /// mapping.
    /// </summary>
    static Result<Gradient> Remapped(Fragments view, Gradient gradient, Fragments range)
    {
        // The range must contain exactly one 'to', so 'from 0 to 1 to 2' and 'from 0' both fail.
        var separators = range.Find(fragment =>
            fragment is WordFragment { } word && word.Is("to", StringComparison.InvariantCultureIgnoreCase));

        if (separators.Length != 1)
            return Fail<Gradient>(view, "A gradient domain looks like 'from a to b'.");

        // Each side is read by Limit; an automatic side sets its flag and leaves its value at 0.
        if (!Limit(view, range.Before(separators[0]), out var target, out bool lowerBound, out var outcome))
            return outcome!;

        if (!Limit(view, range.After(separators[0]), out double upper, out bool upperBound, out outcome))
            return outcome!;

        // Automatic limits are filled in from the gradient's intrinsic domain and its span.
        var (lower, higher) = gradient.IntrinsicDomain;
        double span = higher - lower;

        // Automatic mapping binds whichever limits are left, without modifying either given limit.
        if (lowerBound && upperBound)
        {
            // Worked example with an intrinsic domain of 0 to 1: 'from auto to auto' keeps 0 to 1,
            // 'from auto to 5' sets the lower limit to min(0, 5 - 1) = 0, and 'from 3 to auto'
            // sets the upper limit to max(1, 3 + 1) = 4.
            target = lower;
            upper = higher;
        }
        else if (lowerBound)
            target = Math.Min(lower, upper - span);
        else if (upperBound)
            upper = Math.Max(higher, target + span);

        // The mapping records both the intrinsic and the target domain together with which limits
        // were automatic.
        var mapping = new GradientMapping(lower, higher, target, upper, lowerBound, upperBound);
        return Succeed(view, gradient.Remap(mapping));
    }

    /// <summary>
    /// Reads a single domain limit, i.e. '3', 'noon' or 'auto'.
    /// </summary>
    static bool Limit(Fragments view, Fragments piece, out double value, out bool automatic,
        out Result<Gradient>? failure)
    {
        // Outputs are reset up front so every return leaves them defined.
        value = 0d;
        automatic = false;
        failure = null;

        var body = piece.Reduced.Body;
        // 'auto' is checked first, then a plain number, an angle in degrees, a date and a time;
        // the first reading that succeeds wins, and dates and times are turned into numbers
        // through ToNumber.
        if (body.Length == 1 && body[0] is WordFragment word &&
            word.Is("auto", StringComparison.InvariantCultureIgnoreCase))
        {
            automatic = true;
            return true;
        }

        var number = Number(piece);
        if (number.Success)
        {
            value = number.Value;
            return true;
        }

        var angle = Angle(piece);
        if (angle.Success)
        {
            value = angle.Value.Degrees;
            return true;
        }

        var date = Date(piece);
        if (date.Success)
        {
            value = date.Value.ToNumber();
            return true;
        }

        var time = Time(piece);
        if (time.Success)
        {
            value = time.Value.ToNumber();
            return true;
        }

        failure = Fail<Gradient>(view, $"'{piece.Coverage().Trim()}' is not a domain limit.");
        return false;
    }

    #endregion

    #region Tracked

    /// <summary>
    /// Reads a guid, i.e. '28b2dd30-2424-4626-9cbc-78ac15de82f2'.
    /// </summary>
    public static Result<Guid> Guid(Fragments view)
    {
        if (Defective<Guid>(view, out var outcome))
            return outcome;

        // The trimmed text goes to System.Guid.TryParse, so braced and hyphen-free forms pass as
        // well.
        if (System.Guid.TryParse(view.Reduced.InnerContent.Coverage().Trim(), out var guid))
            return Succeed(view, guid);

        return Fail<Guid>(view, "Expected a guid, i.e. '28b2dd30-2424-4626-9cbc-78ac15de82f2'.");
    }

    #endregion

    #region Interval

    /// <summary>
    /// Both bounds are required, so 'interval(3)' fails during binding.
    /// </summary>
    static readonly ArgumentSyntax[] IntervalSyntax =
    {
        ArgumentSyntax.Required("lower bound", "a", "t0", "min", "lower", "start"),
        ArgumentSyntax.Required("upper bound", "b", "t1", "max", "upper", "end")
    };

    /// <summary>
    /// Reads an interval, i.e. '3 to 7', '[3,7]' or 'interval(3, 7)'.
    /// </summary>
    public static Result<Rhino.Geometry.Interval> Interval(Fragments view)
    {
        if (Defective<Rhino.Geometry.Interval>(view, out var invalid))
            return invalid;

        if (IsFunctionCall(view, out var name, out var arguments))
        {
            // Only these constructor names are accepted; the bound fragments are then read as
            // plain numbers.
            if (!name!.Is("int", "interval", "dom", "domain"))
                return Fail<Rhino.Geometry.Interval>(view, name, $"'{name.Text}' is not an interval constructor.");

            if (!Bind<Rhino.Geometry.Interval>(arguments!, IntervalSyntax, out var bound, out var outcome))
                return outcome!;

            // Binding succeeded, so both required slots are present for the null-forgiving reads.
            return Bounds(view, bound[0]!.Value, bound[1]!.Value);
        }

        var fragments = view.Reduced;
        var inner = fragments.InnerContent;

        var words = inner.Find(fragment =>
            fragment is WordFragment { } word && word.Is("to", StringComparison.InvariantCultureIgnoreCase));

        // A second 'to' is reported at its own position.
        if (words.Length > 1)
            return Fail<Rhino.Geometry.Interval>(view, words[1], "An interval may only have one 'to' separator.");

        if (words.Length == 1)
        {
            var to = words[0];
            // 'to' must not touch either neighbour, so it is only taken as a separator when
            // surrounded by whitespace.
            if (to.IsAdjacentTo(to.Prev) || to.IsAdjacentTo(to.Next))
                return Fail<Rhino.Geometry.Interval>(view, to, "Interval notation needs whitespace on both sides of 'to'.");

            return Bounds(view, inner.Before(to), inner.After(to));
        }

        // The bracketed form needs outer brackets that make an acceptable pair and content with
        // exactly one comma, as in '[3,7]'.
        var wrapper = fragments.OuterBrackets;
        if (wrapper != null && Shapes(wrapper, fragments.Options))
        {
            var commas = inner.Find(fragment => fragment is SymbolFragment { Symbol: ',' });
            if (commas.Length == 1)
                return Bounds(view, inner.Before(commas[0]), inner.After(commas[0]));
        }

        return Fail<Rhino.Geometry.Interval>(view, "Expected interval notation, i.e. '3 to 7' or '[3,7]'.");
    }

    /// <summary>
    /// Both bounds are read as plain numbers and passed in written order, so '7 to 3' gives an
    /// interval from 7 to 3.
    /// </summary>
    static Result<Rhino.Geometry.Interval> Bounds(Fragments view, Fragments lower, Fragments upper)
    {
        var lowerValue = Number(lower);
        if (!lowerValue.Success)
            return lowerValue.WithValue<Rhino.Geometry.Interval>(default);

        var upperValue = Number(upper);
        if (!upperValue.Success)
            return upperValue.WithValue<Rhino.Geometry.Interval>(default);

        return Succeed(view, new Rhino.Geometry.Interval(lowerValue.Value, upperValue.Value));
    }

    /// <summary>
    /// Whether a pair of shapes forms a set together, i.e. '(3, 7]' is fine while '[3}' is not.
    /// </summary>
    static bool Shapes(BracketFragment wrapper, Fragmentation options)
    {
        // Braces belong to sets and paths.
        if (wrapper.Shape == BracketShape.Curly || wrapper.Partner.Shape == BracketShape.Curly)
            return false;

        // Matching shapes such as '[3,7]' or '(3,7)' always form an interval; mixed shapes such as
        // '(3,7]' need the FlexibleBrackets option.
        if (wrapper.Shape == wrapper.Partner.Shape)
            return true;

        return options.HasFlag(Fragmentation.FlexibleBrackets);
    }

    #endregion

    #region Branching

    /// <summary>
    /// Reads list notation, i.e. '[1,2,3,4,5]'.
    /// </summary>
    public static Result<ITwig> List(Fragments view, Notation allowed = Notation.SingleValue,
        CancellationToken token = default)
    {
        if (Defective<ITwig>(view, out var outcome))
            return outcome;

        var body = view.Reduced.Body;

        // A list needs at least its two brackets, and the opening bracket's partner must be the
        // last fragment, so '[1,2] 3' fails.
        if (body.Length < 2)
            return Fail<ITwig>(view, "A list must be surrounded by square brackets.");

        if (body[0] is not BracketFragment start || !start.IsOpening)
            return Fail<ITwig>(view, "A list must be surrounded by square brackets.");

        if (!ReferenceEquals(start.Partner, body[body.Length - 1]))
            return Fail<ITwig>(view, "A list must be surrounded by square brackets.");

        // Both brackets must be square, so '(1,2)' is not a list.
        if (start.Shape != BracketShape.Square || start.Partner.Shape != BracketShape.Square)
            return Fail<ITwig>(view, "A list must be surrounded by square brackets.");

        var inner = start.Interior;
        // '[]' yields an empty twig rather than a twig holding one null item.
        if (inner.Body.Length == 0)
            return Succeed<ITwig>(view, Garden.ITwigFromPears(new IPear[0]));

        var args = inner.Split(',');
        var pears = new IPear?[args.Length];

        for (int i = 0; i < args.Length; i++)
        {
            // Each item is sniffed with the same allowed notations and token, so nested lists are
            // read recursively; a failing item keeps its own span on this view's source.
            var sniff = Sniff(args[i], allowed, out var used, token);
            if (!sniff.Success)
                return Result<ITwig>.Fail(sniff.Error, view.Source, sniff.Start, sniff.After);

            // Items read as a set notation are stored by their trimmed text, items that produced
            // no notation or a null value become null pears, and everything else wraps the sniffed
            // value.
            if ((used & Notation.Sets) != 0)
                pears[i] = Garden.IPear(args[i].Coverage().Trim());
            else if (used == Notation.None || sniff.Value == null)
                pears[i] = null;
            else
                pears[i] = Garden.IPear(sniff.Value);
        }

        return Succeed<ITwig>(view, Garden.ITwigFromPears(pears));
    }

    /// <summary>
    /// Reads null notation, i.e. 'null' or '∅'.
    /// </summary>
    public static Result<object?> Null(Fragments view)
    {
        if (Defective<object?>(view, out var outcome))
            return outcome;

        var body = view.Reduced.InnerContent.Body;
        if (body.Length == 1)
        {
            // 'null' and 'void' match case-insensitively, and '∅' is accepted as a single symbol.
            if (body[0] is WordFragment word && (word.Is("null", StringComparison.InvariantCultureIgnoreCase) || word.Is("void", StringComparison.InvariantCultureIgnoreCase)))
                return Succeed<object?>(view, null);

            if (body[0] is SymbolFragment { Symbol: '∅' })
                return Succeed<object?>(view, null);
        }

        return Fail<object?>(view, "Expected 'null', 'void' or '∅'.");
    }

    #endregion

    #region Numeric

    /// <summary>
    /// Interprets plain numeric notation, i.e. a real number without any unit.
    /// </summary>
    public static Result<double> Number(Fragments view)
    {
        // Goes through the full expression evaluator, so '2 + 3' reads as 5; angles and complex
        // values fail because they are not plain numbers.
        var outcome = NumericExpression(view);
        if (!outcome.Success)
            return outcome.WithValue<double>(0d);

        switch (outcome.Value)
        {
            case double d:
                return outcome.WithValue(d);
            case BigInteger b:
                return outcome.WithValue((double)b);
        }

        return Fail<double>(view, $"'{view.Coverage().Trim()}' is not a plain number.");
    }

    /// <summary>
    /// Interprets integral notation as an Int32 value.
    /// </summary>
    public static Result<int> Integer32(Fragments view)
    {
        var outcome = Integer(view);
        if (!outcome.Success)
            return outcome.WithValue<int>(0);

        var value = outcome.Value;
        // The range is checked before the cast, so '3000000000' fails instead of wrapping around.
        if (value < int.MinValue || value > int.MaxValue)
            return Fail<int>(view, $"'{view.Content()}' is too large to be a 32 bit integer.");

        return outcome.WithValue((int)value);
    }

    /// <summary>
    /// Interprets integral notation, i.e. when "the fractional part of a number is zero".
    /// </summary>
    public static Result<BigInteger> Integer(Fragments view)
    {
        if (Defective<BigInteger>(view, out var outcome))
            return outcome;

        // Unlike Number this evaluates nothing: only a lone number or a sign with a number is
        // accepted, so '2 + 3' is not an integer here.
        var body = view.Reduced.InnerContent.Body;

        if (body.Length == 1 && body[0] is NumberFragment number)
            return Whole(view, number, 1);

        // A sign in front of a whole number may be separated by whitespace, i.e. '- 3'.
        if (body.Length == 2 && IsSign(body[0], out double sign) && body[1] is NumberFragment signed)
            return Whole(view, signed, sign < 0d ? -1 : 1);

        return Fail<BigInteger>(view, $"Expected an integer.");
    }

    /// <summary>
    /// A fractional literal is rejected at its number fragment; otherwise its integral value is
    /// multiplied by the sign.
    /// </summary>
    static Result<BigInteger> Whole(Fragments view, NumberFragment number, int sign)
    {
        if (number.IsFractional)
            return Fail<BigInteger>(view, number, $"'{number.Text}' is not a whole number.");

        return Succeed(view, sign * number.Integral);
    }

    /// <summary>
    /// Whether the fragment is a leading sign.
    /// </summary>
    static bool IsSign(Fragment fragment, out double sign)
    {
        // sign defaults to 1, so a '+' or any non-sign fragment leaves it positive; only '-' and
        // '+' symbols count as signs.
        sign = 1d;
        if (fragment is not SymbolFragment symbol)
            return false;

        if (symbol.Symbol == '-')
            sign = -1d;
        else if (symbol.Symbol != '+')
            return false;

        return true;
    }

    #endregion

    #region Generic

    /// <summary>
    /// Reads path pattern notation, i.e. '{0;1}[0]' or '{0;1;2}[*]'.
    /// </summary>
    /// <returns>
    ///   1. Path elements
    ///   2. Match pattern or null if not specified.
    /// </returns>
    public static Result<(Fragments[] path, Fragments? match)> PathPattern(Fragments view)
    {
        if (Defective<(Fragments[] path, Fragments? match)>(view, out var outcome))
            return outcome;

        // The path must open with a curly brace that has a partner; what follows is either nothing
        // or a single square-bracketed item that ends the notation.
        var body = view.Reduced.Body;
        if (body.Length == 0)
            return Fail<(Fragments[] path, Fragments? match)>(view, "Path notation may not be empty.");

        if (body[0] is not BracketFragment start || !start.IsOpening || start.Shape != BracketShape.Curly)
            return Fail<(Fragments[] path, Fragments? match)>(view, body[0], "Path notation starts with a curly brace.");

        if (start.Partner == null)
            return Fail<(Fragments[] path, Fragments? match)>(view, start, "This brace is never closed.");

        var partner = start.Partner;
        // Elements are returned as unread fragment views, leaving their interpretation to callers
        // such as Path.
        var path = Elements(start.Interior);

        var remainder = view.Reduced.After(partner);
        if (remainder.Body.Length == 0)
            return Succeed<(Fragments[] path, Fragments? match)>(view, (path, null));

        if (remainder.Body[0] is not BracketFragment bracket || !bracket.IsOpening ||
            bracket.Shape != BracketShape.Square)
            return Fail<(Fragments[] path, Fragments? match)>(view, remainder.Body[0], "A path item is written inside square brackets.");

        if (bracket.Partner == null)
            return Fail<(Fragments[] path, Fragments? match)>(view, bracket, "This bracket is never closed.");

        // The item's closing bracket must be the last fragment, so '{0}[1] x' fails at the 'x'.
        if (!ReferenceEquals(bracket.Partner, remainder.Body[remainder.Body.Length - 1]))
            return Fail<(Fragments[] path, Fragments? match)>(view, remainder.Body[remainder.Body.Length - 1], "Path notation ends with its item.");

        return Succeed<(Fragments[] path, Fragments? match)>(view, (path, bracket.Interior));
    }

    /// <summary>
    /// Splits the elements of a path pattern on the ';' separators.
    /// </summary>
    static Fragments[] Elements(Fragments interior) =>
        interior.Reduced.Body.Length == 0 ? [] : interior.Split(';');

    /// <summary>
    /// Interprets a single path, i.e. '{0;1;2}'.
    /// </summary>
    public static Result<Path> Path(Fragments view)
    {
        var notation = PathPattern(view);
        if (!notation.Success)
            return notation.WithValue<Path>(null!);

        var elements = notation.Value.path;

        // '{}' has no elements and is refused.
        if (elements.Length == 0)
            return Fail<Path>(view, "A path needs at least one element.");

        var indices = new List<int>(elements.Length);
        foreach (var element in elements)
        {
            var number = Integer(element);
            if (!number.Success)
                return number.WithValue<Path>(null!);

            // Negative and oversize elements are reported across that element's fragments, so
            // '{0;-1}' points at '-1'.
            if (number.Value < 0)
                return Result<Path>.Fail("Path elements may not be negative.", view.Source, element.Head.Start, element.Tail.Start);

            if (number.Value > int.MaxValue)
                return Result<Path>.Fail("Path elements must fit in a 32 bit integer.", view.Source, element.Head.Start, element.Tail.Start);

            indices.Add((int)number.Value);
        }

        return Succeed(view, new Path(indices.ToArray()));
    }

    #endregion

    #region Spatial

    /// <summary>
    /// Named planes through the world origin; xy, yz and zx are the standard world planes.
    /// </summary>
    static readonly Dictionary<string, Plane> Planes = BuildPlanes();

    /// <summary>
    /// The reversed names swap the two axes and negate the third to stay right-handed: for xz, x ×
    /// z = -y, so its normal is -y; likewise yx gets -z and zy gets -x.
    /// </summary>
    static Dictionary<string, Plane> BuildPlanes() => new(StringComparer.OrdinalIgnoreCase)
    {
        { "xy", Rhino.Geometry.Plane.WorldXY },
        { "yz", Rhino.Geometry.Plane.WorldYZ },
        { "zx", Rhino.Geometry.Plane.WorldZX },
        { "xz", new() { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.ZAxis, ZAxis = -Vector3d.YAxis } },
        { "yx", new() { Origin = Point3d.Origin, XAxis = Vector3d.YAxis, YAxis = Vector3d.XAxis, ZAxis = -Vector3d.ZAxis } },
        { "zy", new() { Origin = Point3d.Origin, XAxis = Vector3d.ZAxis, YAxis = Vector3d.YAxis, ZAxis = -Vector3d.XAxis } },
    };

    /// <summary>
    /// Four optional slots, origin, x axis, y axis and normal, read as indices 0 to 3 in
    /// Constructed.
    /// </summary>
    static readonly ArgumentSyntax[] PlaneSyntax =
    {
        ArgumentSyntax.Optional("origin", "o", "origin", "point", "p"),
        ArgumentSyntax.Optional("x axis", "x", "xaxis"),
        ArgumentSyntax.Optional("y axis", "y", "yaxis"),
        ArgumentSyntax.Optional("normal", "n", "z", "normal", "zaxis")
    };

    /// <summary>
    /// Reads the arguments of a constructed plane, i.e. 'pl(1, 2, 3)' or 'pl(o = (1,2,3), x = y, y = -z)'.
    /// </summary>
    static Result<Plane> Constructed(Fragments view, Fragments interior)
    {
        var arguments = Arguments.Create(interior);

        // Unnamed values are the coordinates of the origin.
        if (arguments.AllPositional && arguments.Count > 0)
        {
            // Positional arguments are read together as a point, so 'pl(1, 2, 3)' is the world xy
            // plane moved to (1, 2, 3).
            var point = Point3(interior);
            if (!point.Success)
                return point.WithValue<Plane>(default);

            var plane = Rhino.Geometry.Plane.WorldXY;
            plane.Origin = point.Value;
            return Succeed(view, plane);
        }

        if (!Bind<Plane>(interior, PlaneSyntax, out var args, out var outcome))
            return outcome!;

        // Named parts are applied to the world xy plane in a fixed order: origin first, then
        // normal, then axes.
        var value = Rhino.Geometry.Plane.WorldXY;

        if (args[0] != null)
        {
            var origin = Point3(args[0]!.Value);
            if (!origin.Success)
                return origin.WithValue<Plane>(default);

            value.Origin = origin.Value;
        }

        if (args[3] != null)
        {
            var normal = Vector3(args[3]!.Value);
            if (!normal.Success)
                return normal.WithValue<Plane>(default);

            // The normal builds a new plane at the current origin, which is why the origin is set
            // first; a result that fails IsValid is reported as a bad normal.
            var built = new Plane(value.Origin, normal.Value);
            if (!built.IsValid)
                return Fail<Plane>(view, "That normal does not describe a plane.");

            value = built;
        }

        if (args[1] != null || args[2] != null)
        {
            // Axes come as a pair and replace any plane built from the normal, keeping only its
            // origin, so when both are given the axes decide the orientation.
            if (args[1] == null || args[2] == null)
                return Fail<Plane>(view, "Both axes are needed, or neither.");

            var xAxis = Vector3(args[1]!.Value);
            if (!xAxis.Success)
                return xAxis.WithValue<Plane>(default);

            var yAxis = Vector3(args[2]!.Value);
            if (!yAxis.Success)
                return yAxis.WithValue<Plane>(default);

            var built = new Plane(value.Origin, xAxis.Value, yAxis.Value);
            if (!built.IsValid)
                return Fail<Plane>(view, "Those axes do not describe a plane.");

            value = built;
        }

        return Succeed(view, value);
    }

    /// <summary>
    /// Reads a frame, which may be either a plane or a point.
    /// </summary>
    /// <remarks>
    /// A point becomes the origin of the existing plane, or of the world xy plane when none is given.
    /// </remarks>
    public static Result<Plane> Frame(Fragments view, Plane? existing = null)
    {
        // Plane notation takes precedence, so 'xy' is a plane; only when that fails is the text
        // read as a point.
        var plane = Plane(view);
        if (plane.Success)
            return plane;

        var point = Point3(view);
        if (!point.Success)
            return Fail<Plane>(view, $"'{view.Coverage().Trim()}' is neither a point nor a plane.");

        // Plane is a value type, so setting Origin changes this copy only and the caller's plane
        // stays as it was.
        var frame = existing ?? Rhino.Geometry.Plane.WorldXY;
        frame.Origin = point.Value;

        // The point result's span is reused for the frame.
        return point.WithValue(frame);
    }

    /// <summary>
    /// Reads a plane notation, i.e. 'yx', '-world xy' or 'pl(5, x = y, y = -z)'.
    /// </summary>
    public static Result<Plane> Plane(Fragments view)
    {
        if (Defective<Plane>(view, out var outcome))
            return outcome;

        if (IsFunctionCall(view, out var name, out var arguments))
        {
            if (!name!.Is("pl", "plane"))
                return Fail<Plane>(view, name, $"'{name.Text}' is not a plane constructor.");

            return Constructed(view, arguments!);
        }

        // Named arguments without a constructor, i.e. 'o = (1,2,3), n = z'.
        var inner = view.Reduced.InnerContent;
        // Named arguments without a constructor name are accepted too, e.g. 'o = (1,2,3), n = z'.
        if (Arguments.Create(inner).AllNamed)
            return Constructed(view, inner);

        var body = inner.Body;
        int offset = 0;
        bool flip = false;

        // A leading sign flips the plane, but only when something follows the sign.
        if (body.Length > 1 && IsSign(body[0], out double sign))
        {
            flip = sign < 0d;
            offset = 1;
        }

        var name2 = new StringBuilder();
        // Words are concatenated and hyphens skipped, so 'world-xy', 'world xy' and 'worldxy' all
        // give 'worldxy'; any other fragment fails at that fragment.
        for (int i = offset; i < body.Length; i++)
            if (body[i] is WordFragment word)
                name2.Append(word.Text);
            else if (body[i] is not SymbolFragment { Symbol: '-' })
                return Fail<Plane>(view, body[i], $"'{body[i].Text}' is not part of a plane name.");

        string lower = name2.ToString();
        // A 'world' prefix is stripped case-insensitively before the lookup.
        if (lower.StartsWith("world", StringComparison.OrdinalIgnoreCase))
            lower = lower.Substring(5);

        if (!Planes.TryGetValue(lower, out var value))
            return Fail<Plane>(view, $"'{inner.Coverage().Trim()}' is not a known plane.");

        if (!flip)
            return Succeed(view, value);

        // Flipping negates both in-plane axes and keeps the normal, a half turn about it: (-X) ×
        // (-Y) = X × Y, so the frame stays right-handed.
        return Succeed(view, new Plane
        {
            Origin = value.Origin,
            XAxis = -value.XAxis,
            YAxis = -value.YAxis,
            ZAxis = value.ZAxis
        });
    }

    #endregion

    #region Union

    /// <summary>
    /// Reads range notation, i.e. '1..4' or '1…4'.
    /// </summary>
    public static Result<ITree> Range(Fragments view)
    {
        if (Defective<ITree>(view, out var outcome))
            return outcome;

        // Only text with a double dot or an ellipsis reaches the range parser, which keeps plain
        // numbers from being read as ranges.
        if (!HasRangeOperator(view))
            return Fail<ITree>(view, "A range must contain a double dot or an ellipsis.");

        // The range parser receives the raw reduced text, and any exception it throws becomes a
        // failure spanning the whole view.
        string text = view.Reduced.Coverage();
        try
        {
            var ranges = RangeNotation.ParseRangeExpression(text);
            if (ranges == null || ranges.Length == 0)
                return Fail<ITree>(view, $"'{text.Trim()}' is not a range.");

            return Succeed<ITree>(view, RangeNotation.ToTree(ranges));
        }
        catch (Exception ex)
        {
            return Fail<ITree>(view, ex.Message);
        }
    }

    /// <summary>
    /// Whether the body contains a double dot or an ellipsis, which separate a range.
    /// </summary>
    static bool HasRangeOperator(Fragments view)
    {
        // A double dot counts only when its two '.' symbols touch, so '1. .4' is not a range.
        var body = view.Reduced.Body;
        for (int i = 0; i < body.Length; i++)
        {
            if (body[i] is not SymbolFragment symbol)
                continue;

            if (symbol.Symbol == '…')
                return true;

            if (symbol.Symbol == '.' && i + 1 < body.Length &&
                body[i + 1] is SymbolFragment { Symbol: '.' } other && other.IsAdjacentTo(symbol))
                return true;
        }

        return false;
    }

    #endregion

    #region Disambiguation

    /// <summary>
    /// Attempts to read the notation, restricted to a set of notations. Uses its best interpretation.
    /// </summary>
    /// <param name="view">The notation.</param>
    /// <param name="allowed">The notation to allow, i.e. a single value, list, tree, etc.</param>
    /// <param name="used">The notation which was actually used.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>Value or error.</returns>
    public static IResult Sniff(Fragments view, Notation allowed, out Notation used,
        CancellationToken token = default)
    {
        if (view == null)
            throw new ArgumentNullException(nameof(view));

        used = Notation.None;

        // With nothing allowed the read fails at once; blank content, by contrast, succeeds with
        // null and leaves used at None.
        if (allowed == Notation.None)
            return Fail<object?>(view, "No notation was allowed, so nothing could be read.");

        var inner = view.Reduced.InnerContent;
        if (inner.Body.Length == 0)
            return Succeed<object?>(view, null);

        // Quoted text is read as text only.
        if (inner.Body.Length == 1 && inner.Body[0] is LiteralFragment { Defect: null } literal)
        {
            // A sound quoted literal is only ever text; when text is not allowed it fails instead
            // of trying other notations.
            if (!allowed.HasFlag(Notation.Text))
                return Fail<object?>(view, "Quoted text cannot be read as anything else.");

            used = Notation.Text;
            return Succeed<object?>(view, literal.Content);
        }

        IResult? outcome = null;
        // The order below settles ambiguous cases: Interval precedes List, so '[3,7]' becomes an
        // interval when both are allowed, and Boolean precedes Text, so 'yes' is a boolean.
        if (Consider(view, allowed, Notation.Interval, Interval, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.List, v => List(v, allowed, token), ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Range, Range, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Null, Null, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Boolean, Boolean, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Guid, Guid, ref used, ref outcome))
            return outcome;

        // TimeSpan precedes DateTime, so '13:45' reads as a time span when both are allowed.
        if (Consider(view, allowed, Notation.TimeSpan, Time, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.DateTime, Date, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Colour, v => Colour(v), ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Gradient, Gradient, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Plane, Plane, ref used, ref outcome))
            return outcome;

        // Point2 is only tried for a uv-point constructor call; other coordinate text such as '3,
        // 4' falls through to Point3 with z = 0.
        if (IsUvPointCall(view) && Consider(view, allowed, Notation.Point, Point2, ref used, ref outcome))
            return outcome;

        // Point precedes Vector, so '3, 4, 5' is a point when both are allowed; 'x' fails as a
        // point and then reads as a vector.
        if (Consider(view, allowed, Notation.Point, Point3, ref used, ref outcome))
            return outcome;

        if (Consider(view, allowed, Notation.Vector, Vector3, ref used, ref outcome))
            return outcome;

        // Numbers in whichever numeric notations are allowed.
        if (Numeric(view, allowed, ref used, ref outcome, token))
            return outcome;

        // Functions come after numbers, so text that reads as a number is never turned into a
        // function.
        if (Consider(view, allowed, Notation.Function, Function, ref used, ref outcome))
            return outcome;

        // Constructor calls handled by a registered assistant come next, and text is the last
        // resort.
        if (Constructor(view, allowed, ref used, ref outcome))
            return outcome;

        // Text is the fallback, and every other notation takes precedence over text which
        // contains for instance numbers, colour code hexadecimals or expressions.
        if (Consider(view, allowed, Notation.Text, Text, ref used, ref outcome))
            return outcome;

        // All of the above failed.
        var valid = view.Validate();
        // A structural defect is reported in preference to the generic message because it explains
        // why every reader failed.
        if (!valid.Success)
            return Result<object?>.Fail(valid.Error, view.Source, valid.Start, valid.After);

        return Fail<object?>(view, $"'{inner.Coverage().Trim()}' is not a value in any of the expected notations.");
    }

    /// <summary>
    /// Whether the notation is a two-dimensional point in named form, for instance 'p2(u = 3, v = 4)'.
    /// </summary>
    static bool IsUvPointCall(Fragments view) =>
        IsFunctionCall(view, out var name, out _) && name!.Is("p2", "uv", "point2");

    /// <summary>
    /// Attempts to read the notation in a notation which has been allowed.
    /// </summary>
    static bool Consider<T>(Fragments view, Notation allowed, Notation notation,
        Func<Fragments, Result<T>> read, ref Notation used, ref IResult? outcome)
    {
        // A notation missing from allowed is skipped without calling its reader.
        if (!allowed.HasFlag(notation))
            return false;

        var result = read(view);
        if (result.Success)
        {
            used = notation;
            outcome = result;
            return true;
        }

        // A defect matters to the user only when nothing else would have been allowed to apply.
        if (allowed == notation)
        {
            // When allowed names exactly this notation its failure is the answer, so a lone
            // Boolean with 'maybe' returns Boolean's own message; with other notations allowed the
            // failure is dropped and the next reader runs.
            outcome = result;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Attempts to construct the notated value through a registered assistant.
    /// </summary>
    static bool Constructor(Fragments view, Notation allowed, ref Notation used, ref IResult? outcome)
    {
        if (!allowed.HasFlag(Notation.Constructor))
            return false;

        if (!IsFunctionCall(view, out var name, out var arguments))
            return false;

        // The assistant is found by the call's name; an unknown name leaves the remaining
        // notations to be tried.
        var assistant = TypeAssistantServer.FindConstructor(name!.Text);
        if (assistant == null)
            return false;

        // The assistant parses the argument text alone, so its error positions are relative to
        // that text and are shifted by the arguments' start: an error at 2 with arguments starting
        // at 10 lands at 12.
        int offset = arguments!.Head.Start;
        IResult result;
        try
        {
            result = assistant.Parse(name.Text, arguments.Coverage(), null);
        }
        catch (Exception ex)
        {
            // Assistants may throw on arguments they cannot handle.
            outcome = Fail<object?>(view, name, ex.Message);
            // An exception becomes a failure at the call name and still ends the search.
            return true;
        }

        if (result.Success)
        {
            used = Notation.Constructor;
            outcome = Succeed<object?>(view, result.Value);
            return true;
        }

        // A failed parse also ends the search, unlike a failure in Consider when several notations
        // are allowed.
        outcome = Result<object?>.Fail(result.Error, view.Source, offset + result.Start, offset + result.After);
        return true;
    }

    /// <summary>
    /// The numeric reading of the notation under the numeric notations which have been allowed.
    /// </summary>
    static bool Numeric(Fragments view, Notation allowed, ref Notation used, ref IResult? outcome, CancellationToken token)
    {
        // Only the numeric flags inside allowed matter here; the expression is evaluated once and
        // its runtime type picks the notation.
        var numeric = allowed & (Notation.Integer | Notation.Decimal | Notation.Angle | Notation.Complex);
        if (numeric == Notation.None)
            return false;

        var number = NumericExpression(view, token);
        if (!number.Success)
        {
            // Only when it was the only possibility.
            if (allowed == numeric)
            {
                // An evaluation failure is returned only when numeric notations are all that is
                // allowed, mirroring Consider.
                outcome = number;
                return true;
            }

            return false;
        }

        switch (number.Value)
        {
            case BigInteger whole:
                if (allowed.HasFlag(Notation.Integer))
                {
                    // Whole numbers that fit Int32 are boxed as int and larger ones stay
                    // BigInteger; both count as Integer.
                    if (whole >= int.MinValue && whole <= int.MaxValue)
                        return Accept(Notation.Integer, number.WithValue((int)whole), ref used, ref outcome);

                    return Accept(Notation.Integer, number.WithValue(whole), ref used, ref outcome);
                }

                // Without Integer a whole number is accepted as a double, so '3' becomes 3.0 under
                // Decimal alone; the reverse does not hold, and '2.5' with only Integer allowed
                // fails below.
                if (allowed.HasFlag(Notation.Decimal))
                    return Accept(Notation.Decimal, number.WithValue((double)whole), ref used, ref outcome);
                break;
            case double real:
                if (allowed.HasFlag(Notation.Decimal))
                    return Accept(Notation.Decimal, number.WithValue(real), ref used, ref outcome);
                break;
            case Angle angle:
                if (allowed.HasFlag(Notation.Angle))
                    return Accept(Notation.Angle, number.WithValue(angle), ref used, ref outcome);
                break;
            case Complex complex:
                if (allowed.HasFlag(Notation.Complex))
                    return Accept(Notation.Complex, number.WithValue(complex), ref used, ref outcome);
                break;
        }

        // Only when it was the only possibility.
        if (allowed == numeric)
        {
            // A number of an unaccepted kind, such as '90°' when only Decimal is allowed, fails
            // here only when no other notation could still apply.
            outcome = Fail<object?>(view, $"'{view.Coverage().Trim()}' is not a number of the expected kind.");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Records an acceptance under the notation which was actually read.
    /// </summary>
    static bool Accept(Notation notation, IResult result, ref Notation used, ref IResult? outcome)
    {
        // Always returns true, so callers can return its result directly.
        used = notation;
        outcome = result;
        return true;
    }

    #endregion

    #region Textual

    /// <summary>
    /// Interprets text notation.
    /// </summary>
    public static Result<string> Text(Fragments view)
    {
        var inner = view.Reduced.InnerContent;
        var body = inner.Body;

        // A quoted literal without defects yields its content; anything else yields the trimmed
        // source text, so unquoted 'hello world' reads as 'hello world'.
        if (body.Length == 1 && body[0] is LiteralFragment { Defect: null } literal)
            return Succeed(view, literal.Content);

        string coverage = inner.Coverage();
        if (coverage.Trim().Length == 0)
            return Fail<string>(view, "Expected text.");

        return Succeed(view, coverage.Trim());
    }

    #endregion

    #region Temporal

    /// <summary>
    /// Named times of day as offsets from midnight; the two-word key matches after Collapse, so
    /// 'second   breakfast' works too.
    /// </summary>
    static readonly Dictionary<string, TimeSpan> Times = new(StringComparer.OrdinalIgnoreCase)
    {
        { "breakfast", TimeSpan.FromHours(9) },
        { "second breakfast", TimeSpan.FromHours(10) },
        { "elevenses", TimeSpan.FromHours(11) },
        { "noon", TimeSpan.FromHours(12) },
        { "midday", TimeSpan.FromHours(12) },
        { "lunch", TimeSpan.FromHours(13) },
        { "luncheon", TimeSpan.FromHours(13) },
        { "dinner", TimeSpan.FromHours(18) },
        { "supper", TimeSpan.FromHours(21) },
        { "midnight", TimeSpan.Zero }
    };

    /// <summary>
    /// Reads temporal notation, i.e. '23:45', 'noon' or '3 days 14:00'.
    /// </summary>
    public static Result<TimeSpan> Time(Fragments view)
    {
        if (Defective<TimeSpan>(view, out var outcome))
            return outcome;

        var inner = view.Reduced.InnerContent;

        // The collapsed text is tried against the named times before any structural reading.
        string text = Collapse(inner.Coverage());
        if (Times.TryGetValue(text, out var meal))
            return Succeed(view, meal);

        // Day syntax may embed a time notation, i.e. '4 days 13:30'.
        var days = inner.Find(fragment =>
            fragment is WordFragment { } word && (word.Is("day", StringComparison.InvariantCultureIgnoreCase) || word.Is("days", StringComparison.InvariantCultureIgnoreCase)));

        // Only one 'day' or 'days' word is allowed.
        if (days.Length > 1)
            return Fail<TimeSpan>(view, days[1], "Time notation allows only one day separator.");

        if (days.Length == 1)
        {
            // The count before the day word must be an integer literal with an optional sign, so
            // '1.5 days 0:00' fails.
            var count = Integer(inner.Before(days[0]));
            if (!count.Success)
                return count.WithValue<TimeSpan>(default);

            // Day counts outside the Int32 range are refused.
            if (count.Value < int.MinValue || count.Value > int.MaxValue)
                return Fail<TimeSpan>(view, days[0], "That is an unreasonable number of days.");

            // The rest is read recursively, so it may itself be a named time: '2 days noon' is two
            // days and twelve hours. A day count with nothing after it fails, because empty text
            // has no colon.
            var rest = Time(inner.After(days[0]));
            if (!rest.Success)
                return rest;

            return Succeed(view, TimeSpan.FromDays((double)count.Value) + rest.Value);
        }

        var culture = CultureInfo.InvariantCulture;
        string value = inner.Coverage().Trim();
        // A colon is required because TimeSpan.TryParse would otherwise read a bare '12' as twelve
        // days.
        if (value.IndexOf(':') < 0)
            return Fail<TimeSpan>(view, "Time notation needs at least one colon, i.e. '12:30'.");

        // Invariant parsing accepts forms such as '23:45', '23:45:10' and '1.02:00:00'.
        if (TimeSpan.TryParse(value, culture, out var time))
            return Succeed(view, time);

        return Fail<TimeSpan>(view, $"'{value}' is not a valid time.");
    }

    /// <summary>
    /// Splits on spaces and tabs, dropping empty pieces, and rejoins with single spaces, so
    /// leading, trailing and repeated whitespace disappears.
    /// </summary>
    static string Collapse(string text)
    {
        string[] words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        return string.Join(" ", words);
    }

    #endregion
}
