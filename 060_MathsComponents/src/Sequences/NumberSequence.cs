using System.Numerics;
namespace MathsComponents.Sequences;

/// <summary>
/// Provides functionality to define, process, and output potentially self-referential
/// number sequences.
/// </summary>
[IoId("00000000-348d-4e08-a3a4-5044c8462365")]
[Author("ObleDor")]
public sealed class NumberSequence : Component {

	/// <summary>
	/// Initializes a new instance of the <see cref="NumberSequence"/> class.
	/// </summary>
    public NumberSequence()
      : base(new Nomen("Number Sequence", "Create a potentially self-referential number sequence.", "Maths", "Seq", 2, Rank.Normal)) {
    }

	/// <summary>
	/// Initializes a new instance of the <see cref="NumberSequence"/> class.
	/// </summary>
	/// <param name="reader">Reader used to deserialize the object.</param>
	public NumberSequence(IReader reader) : base(reader) { }

	/// <summary>
	/// Adds input parameters for the component, defining the formula, initial state, and count.
	/// </summary>
	/// <param name="inputs">Class used to add input parameters to the component.</param>
	protected override void AddInputs(InputAdder inputs)
    {
        var pText = inputs.AddText("Formula", "Sf", "Sequence formula using `S[…n…]` to specify elements in the sequence relative to $n$.", Access.Item);
        pText.Set("n");

        // Initial values may be big integers, so sequences such as factorials can start from exact
        // values.
        inputs.AddNumeric("Initial", "In", "Initial sequence setup.", Access.Twig, Requirement.MayBeMissing).ExoticFilter = NumericFilter.BigInteger;
        // The count is limited to between 1 and 1000 terms in the interface.
        inputs.AddInteger("Count", "N", "Length of final sequence.", new UiInteger(10, 1, 1000), Access.Item);

        pText.Presets.Add("Naturals", null, "n");
        pText.Presets.Add("Even Numbers", null, "n*2 - 2");
        pText.Presets.Add("Odd Numbers", null, "n*2 - 1");
        pText.Presets.Add("Integers", null, "(n/2) * pow(-1, n)");
        pText.Presets.Add("Squares", null, "n²");
        pText.Presets.Add("Factorials", null, "n!");
        pText.Presets.Add("Primes", null, "prime(n)");
        pText.Presets.Add("Harmonic Series", null, "S[n-1] + pow(n, -1)");
        pText.Presets.Add("Geometric Series", null, "S[n-1] + pow(2, -n)");
        pText.Presets.Add("Half-life Decay", null, "0.5 * S[n-1]");
        pText.Presets.Add("Recursive Average", null, "0.5 * S[n-1] + 0.5 * S[n-2]");
        pText.Presets.Add("Fibonacci", null, "S[n-1] + S[n-2]");
        pText.Presets.Add("Collatz", null, "S[n-1] % 2 == 0 ? S[n-1]/2 : S[n-1]*3+1");
        // In this preset Q marks the values that have already occurred in the sequence.
        pText.Presets.Add("Recamán", null, "dynamic min = S[n-1] - n;\r\n      if (min < 0) return S[n-1] + n;\r\n      if (Q[min]) return S[n-1] + n;\r\n      return min;");
    }

	/// <summary>
	/// Adds output parameters for the component, specifying the resulting sequence
	/// and whether it is self-referential.
	/// </summary>
	/// <param name="outputs">Class used to add output parameters to the component.</param>
	protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Sequence", "Sq", "Resulting number sequence.", Access.Twig);
        outputs.AddBoolean("Self-referential", "Sr", "Self-referential sequence indicator, i.e. sequences containing `S[n…]` statements.", Access.Item);
    }

	/// <summary>
	/// Processes the component logic, constructing the sequence based on the provided
	/// formula and initial state.
	/// </summary>
	/// <param name="access">
	/// Provides methods for retrieving input data and setting outputs.
	/// </param>
	protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out string formula);
        access.GetITwig(1, out ITwig initial);
        access.GetItem(2, out int count);

        // Sanity checking
        access.RectifyNonNegative(ref count, "count");
        // A zero count returns an empty list before the formula is parsed, so an invalid formula
        // raises no error in that case.
        if (count == 0)
        {
            access.SetTwig(0, Garden.ITwigEmpty());
            return;
        }

        // Parse formula
        var seq = Grasshopper2.Expressions.Sequence.TryCreate(formula, out string error);
        // A formula that fails to parse stops processing and reports the parser's message.
        if (seq is null)
        {
            access.AddError("Invalid Sequence Notation.", error);
            return;
        }

        // Sanity check the initial sequence.
        Array init = null;
        // Null items are dropped from the initial values, so their positions are not kept.
        if (initial is not null && initial.ItemCount > 0)
        {
            init = initial.NonNullItems.ToArray();
        }

        if (seq.IsSelfReferential)
        {
            // A self-referential formula without initial values only raises a warning, and the
            // sequence is still constructed.
            if (init == null || init.Length == 0)
            {
                access.AddWarning("Self-referential sequence without initial setup.", $"The '{access.NameIn(0)}' input contains a self-referential sequence, but the '{access.NameIn(1)}' input lacks an initial sequence setup.");
            }
        }

        // Construct output
        Array output = seq.Construct(init, count);

        // Simplify big integers (if possible)
        for (int i = 0; i < output.Length; i++)
        {
            // Big integers that fit a smaller numeric type are swapped for it in place, so the
            // output can hold mixed types.
            var obj = output.GetValue(i);
            if (obj is BigInteger bi)
                output.SetValue(bi.Simplify(), i);
        }

        access.SetTwig(0, Garden.ITwigFromList(output));
        access.SetItem(1, seq.IsSelfReferential);
    }
}
