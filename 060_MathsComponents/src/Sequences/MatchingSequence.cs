namespace MathsComponents.Sequences;

/// <summary>
/// Provides mathematical functionalities for sequences, including matching sequences.
/// </summary>
[IoId("00000000-39b5-4a25-b061-be08728e0ede")]
[Author("ObleDor")]
public sealed class MatchingSequence : Component {

	/// <summary>
	/// Initializes a new instance of the <see cref="MatchingSequence"/> class.
	/// </summary>
    public MatchingSequence()
      : base(new Nomen("Matching Sequence", "Create a list of integer indices, one for each value in a given list. Null values in the input list yield null values in the output list. ", "Maths", "Seq", 2, Rank.Normal)) {
    }

	/// <summary>
	/// Initializes a new instance of the <see cref="MatchingSequence"/> class using a specified reader.
	/// </summary>
	/// <param name="reader">Reader used to deserialize the object.</param>
	public MatchingSequence(IReader reader) : base(reader) { }

	/// <summary>
	/// Adds input parameters for the component, specifying the list of values and their properties.
	/// </summary>
	/// <param name="inputs">Class used to add input parameters to the component.</param>
	protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("List", "Li", "List of values.", Access.Twig).Set(new object[] { "Apricot", "Banana", "Cherry", null, "Dewberry" });
    }

	/// <summary>
	/// Adds output parameters for the component, specifying the resulting sequence.
	/// </summary>
	/// <param name="outputs">Class used to add output parameters to the component.</param>
	protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("Sequence", "Sq", "Resulting integer sequence.", Access.Twig);
    }

	/// <summary>
	/// Processes the component logic, calculating the matching sequences
	/// based on the input list.
	/// </summary>
	/// <param name="access">
	/// Provides methods for retrieving input data and setting outputs.
	/// </param>
	protected override void Process(IDataAccess access)
    {
        // The list is read as a whole twig so null entries keep their positions.
        access.GetITwig(0, out ITwig list);

        // One slot per leaf, so the output always has the same length as the input, including null
        // positions.
        var result = new Pear<int>[list.LeafCount];
        for (int i = 0; i < list.LeafCount; i++)
        {
            // A null input leaves a null output at the same index, so for the default list the
            // indices read 0, 1, 2, null, 4.
            if (list.NullAt(i))
                result[i] = null;
            else
                result[i] = Pear<int>.Create(i, list.MetaAt(i));
        }

        access.SetTwig(0, Garden.TwigFromPears(result));
    }
}
