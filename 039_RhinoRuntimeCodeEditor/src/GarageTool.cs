/*
 * Base for toolbox entries that copies the title, description and language of an ICode when it is
 * constructed, keeps the code for running, and leaves Match to subclasses to set Matched.
 */
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor
{
    public abstract class GarageTool : IGarageTool
    {
        protected GarageTool(GarageToolKind kind, ICode code)
        {
            Kind = kind;
            Title = code.Title;
            Description = code.Description;
            LanguageSpec = code.LanguageSpec;
            // Tools start matched, so every entry counts as visible before any search term is
            // applied.
            Matched = true;
            Code = code;
        }
        
        public GarageToolKind Kind { get; }
        public string Title { get; protected set; }
        public string Description { get; protected set; }
        public bool Matched { get; protected set; }
        public LanguageSpec LanguageSpec { get; protected set; }
        public ICode Code { get; }
        public abstract void Match(string term);
    }
}
