namespace Grasshopper.Data.Rules
{
    /// <summary>
    /// Describes baked operator
    /// </summary>
    public enum RuleOperator
    {
        /// <summary>
        /// Between two baked elements, binds an 'and' relationship.
        /// Between two branches, binds an 'and' relationship.
        /// </summary>
        Conjunction = 0,
        /// <summary>
        /// Between two baked elements, binds an 'or' relationship.
        /// Between two branches, binds an 'or' relationship.
        /// </summary>
        Disjunction = 1
    }
}
