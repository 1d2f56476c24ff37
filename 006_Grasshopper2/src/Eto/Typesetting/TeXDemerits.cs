/*
 * Holds a fixed set of integer demerit weights used to score line breaks; every value is get-only
 * once the instance is built.
 */
namespace Eto.Typesetting
{
    /// <summary>
    /// Different parameters and their effect on line break scriteria. 
    /// </summary>
    public sealed class TeXDemerits
    {
        /// <summary>
        /// The constructor is private, so Default is the way to obtain an instance, and each access
        /// builds a new one from the parameter defaults, for example 10 for LineEndingDemerit and
        /// 10000 for ConsecutiveHyphenationDemerits.
        /// </summary>
        public static TeXDemerits Default => new TeXDemerits();

        private TeXDemerits(int lineEndingDemerit = 10,
                            int binaryOperatorDemerits = 700,
                            int relationOperatorDemerits = 500,
                            int explicitHyphenationDemerits = 50,
                            int implicitHyphenationDemerits = 50,
                            int consecutiveHyphenationDemerits = 10000,
                            int penultimateHyphenationDemerits = 5000,
                            int lineIncompatibilityDemerits = 10000)
        {
            // Values are stored unchanged, with no range checks.
            LineEndingDemerit = lineEndingDemerit;

            ExplicitHyphenationDemerits = explicitHyphenationDemerits;
            ImplicitHyphenationDemerits = implicitHyphenationDemerits;
            ConsecutiveHyphenationDemerits = consecutiveHyphenationDemerits;
            PenultimateHyphenationDemerits = penultimateHyphenationDemerits;

            BinaryOperatorDemerits = binaryOperatorDemerits;
            RelationOperatorDemerits = relationOperatorDemerits;
            LineIncompatibilityDemerits = lineIncompatibilityDemerits;
        }

        public int LineEndingDemerit { get; }
        public int ExplicitHyphenationDemerits { get; }
        public int ImplicitHyphenationDemerits { get; }
        public int ConsecutiveHyphenationDemerits { get; }
        public int PenultimateHyphenationDemerits { get; }
        public int LineIncompatibilityDemerits { get; }
        public int BinaryOperatorDemerits { get; }
        public int RelationOperatorDemerits { get; }
    }
}
