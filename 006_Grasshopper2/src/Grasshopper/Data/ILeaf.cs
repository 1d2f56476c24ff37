namespace Grasshopper.Data
{
    /// <summary>
    /// Tree leaf interface; allows you to access data via a tree's leaves.
    /// </summary>
    public interface ILeaf
    {
        /// <summary>
        /// A leaf pairs the stored pear with the site where it sits in the tree.
        /// </summary>
        IPear Pear { get; }
        Site Site { get; }
    }
}
