namespace TransformComponents
{
    /// <summary>
    /// Section names within the <see cref="Group.Transform"/> tab.
    /// </summary>
    internal static class SubGroup
    {
        public const string Analysis = "Analysis";
        public const string Exotic = "Exotic";
    }
}
