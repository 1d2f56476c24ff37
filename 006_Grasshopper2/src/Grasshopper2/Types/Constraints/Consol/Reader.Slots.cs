namespace Grasshopper2.Types.Constraints.Consol;

internal readonly partial struct Reader
{
    /// <summary>
    /// The value at a slot's root; its derivative is 1 where that root is the seed, 0 elsewhere.
    /// </summary>
    public Dual this[int slot]
    {
        get
        {
            var root = _roots[slot];
            return new Dual(_values[root], root == _seed ? 1.0 : 0.0);
        }
    }

    /// <summary>The same values, with another root as the perturbation.</summary>
    public Reader WithSeed(int root) => new(_values, _roots, Scale, root);
}
