namespace Grasshopper.Data.Rules
{
    /// <summary>
    /// A streamable Rule.
    /// </summary>
    public interface IRule
    {
        /// <summary>
        /// Notation is the text form of the rule; Apply tests a single integer against it.
        /// </summary>
        string Notation { get; }
        bool Apply(int number);
    }
}
