using System;

namespace Grasshopper2.UI
{
    /// <summary>
    /// Sets the displayed name for a type or type member. Also applies sorting to
    /// the whole tree where names are displayed.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NomenAttribute : Attribute
    {
        /// <summary>
        /// Initializes attribute.
        /// </summary>
        /// <param name="name">A name for the type.</param>
        /// <param name="info">A infotip for the type.</param>
        public NomenAttribute(string name, string info) : this(new Nomen(name, info))
        { }

        /// <summary>
        /// Initializes attribute.
        /// </summary>
        /// <param name="name">A name for the type.</param>
        /// <param name="info">A infotip for the type.</param>
        /// <param name="category">The content that the object belongs to. Objects with
        /// identical names across different categories are treated as different entities.</param>
        public NomenAttribute(string name, string info, string category, string section) : this(new Nomen(name, info, category, section))
        { }

        /// <summary>
        /// Initializes attribute.
        /// </summary>
        /// <param name="name">A name for the type.</param>
        /// <param name="info">A infotip for the type.</param>
        /// <param name="category">The chapter that the object belongs to. Objects with
        /// identical names across different categories are treated as different entities.</param>
        /// <param name="tier">The prefered order the object should appear in alongside other objects.</param>
        public NomenAttribute(string name, string info, string category, string section, int tier) : this(new Nomen(CompoundToName(name), info, category, section, tier, Rank.Normal, CompoundToKey(name)))
        { }

        /// <summary>
        /// A name given as "display|key" splits at the first bar; the part before it is the name.
        /// </summary>
        private static string CompoundToName(string compound)
        {
            int splitter = compound.IndexOf('|');
            if (splitter < 0)
                return compound;

            return compound.Substring(0, splitter);
        }

        /// <summary>
        /// Returns null when there is no bar, so the nomen's sort key falls back to its name.
        /// </summary>
        private static string CompoundToKey(string compound)
        {
            int splitter = compound.IndexOf('|');
            if (splitter < 0)
                return null;

            return compound.Substring(splitter+1, compound.Length - (splitter+1));
        }

        private NomenAttribute(Nomen nomen)
        {
            nomen ??= new Nomen(null, null);
            Nomen = nomen;
        }

        /// <summary>
        /// The current nomen.
        /// </summary>
        public Nomen Nomen { get; }
    }
}
