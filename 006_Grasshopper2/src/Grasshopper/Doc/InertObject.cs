using Grasshopper.UI;

namespace Grasshopper.Doc
{
    /// <summary>
    /// Represents a document object that has no role in the definition.
    /// </summary>
    public abstract class InertObject : DocumentObject
    {
        /// <summary>
        /// Creates a new instance of an inert object.
        /// </summary>
        /// <param name="nomen">Proper name of the new object.</param>
        protected InertObject(Nomen nomen) : base(nomen)
        {
        }

        /// <summary>
        /// Gets the state of an inert object which does not implement it.
        /// </summary>
        public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;

        /// <summary>
        /// Inert objects do not respond to expiration.
        /// </summary>
        public override void Expire()
        {
            // No expiration
        }

        /// <summary>
        /// Inert objects do not respond to solution state change.
        /// </summary>
        /// <param name="solution">Not used.</param>
        /// <param name="stack">Not used.</param>
        /// <returns>An empty solution data object.</returns>
        public override SolutionData Compute(Solution solution, CallStack stack)
        {
            // Dereferences solution, so a null solution throws, even though the parameter is
            // otherwise ignored.
            return SolutionData.Empty(solution.Id);
        }
    }
}
