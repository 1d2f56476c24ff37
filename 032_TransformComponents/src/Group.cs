namespace TransformComponents
{
    /// <summary>
    /// Tab name shared by the components of this library.
    /// </summary>
    internal static class Group
    {
        public const string Transform = "Transform";
    }
}
