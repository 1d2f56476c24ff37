namespace VectorComponents.Distribution
{
    /// <summary>
    /// Positions of the parameters of a component, in the order they were added.
    /// </summary>
    internal static class DataId
    {
        public const int P0 = 0;
        public const int P1 = 1;
        public const int P2 = 2;
        public const int P3 = 3;
    }
}
