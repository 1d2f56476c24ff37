using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.GH
{
    /// <summary>
    /// Defines language specifications for Grasshopper context scripts.
    /// </summary>
    public static class ScriptSpecs
    {
        /// <summary>
        /// Grasshopper language specification. Useful for wild-card version code-dependency matching.
        /// </summary>
        public static LanguageSpec Grasshopper { get; } = new LanguageSpec("*.*.grasshopper");

        /// <summary>
        /// Grasshopper 1 generation specification.
        /// </summary>
        public static LanguageSpec Grasshopper1 { get; } = new LanguageSpec("*.*.grasshopper", "1.*");
        /// <summary>
        /// Grasshopper 2 generation specification.
        /// </summary>
        public static LanguageSpec Grasshopper2 { get; } = new LanguageSpec("*.*.grasshopper", "2.*");
    }
}
