namespace Grasshopper2.Doc
{
    /// <summary>
    /// The coarse state reported by IDocumentObject.Phase.
    /// </summary>
    public enum Phase
    {
        /// <summary>
        /// Unknown or Irrelevant state; occurs in param.PreviewCapable = false; or comp.Locked = true.
        /// Acts like <see cref="Completed"/> for the most part.
        /// </summary>
        Irrelevant,
        
        /// <summary>
        /// The object is scheduled for recomputation; waiting for expiry to be recognised by the solution object.
        /// </summary>
        Expired,

        /// <summary>
        /// The object is in this state between paired calls to OnStartSolve() and OnEndSolve().
        /// </summary>
        Computing,

        /// <summary>
        /// The object successfully computed some data.
        /// </summary>
        Completed,

        /// <summary>
        /// The object was cancelled during its last computation cycle.
        /// </summary>
        Cancelled,

        /// <summary>
        /// The object crashed while recomputing data.
        /// </summary>
        Faulted
    }
}
