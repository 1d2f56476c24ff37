/*
 * Base for a searchable list of tools that belongs to a codes aspect. Setting SearchTerm
 * normalizes the value, raises notifications for SearchTerm and HasSearchTerm, then calls
 * RefreshToolBox, which asks each tool to update its Matched flag. IsBusy is set while a refresh
 * runs and is cleared again even if one fails. Subclasses decide how a tool runs by implementing
 * both Operate overloads.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor
{
    public abstract class GarageToolBox : ListAspect<IGarageTool>, IGarageToolBox
    {
        protected readonly ICodesAspect m_codes;
        protected bool m_busy;
        protected string m_searchTerm = string.Empty;
        protected GarageToolBox(GarageToolBoxKind kind, Uri baseUri, ICodesAspect codes, string title, string description)
        {
            m_codes = codes;
            Kind = kind;
            Base = baseUri;
            Title = title;
            Description = description;
        }
        public Uri Base { get; }
        public GarageToolBoxKind Kind { get; }
        public ICodesAspect Codes => m_codes;
        public bool IsBusy
        {
            get => m_busy;
            protected set
            {
                if (m_busy != value)
                {
                    m_busy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }
        public string Title { get; protected set; }
        public string Description { get; protected set; }
        /// <summary>
        /// A whitespace-only term counts as no search term, and RefreshToolBox trims it to the
        /// empty string, which every tool matches.
        /// </summary>
        public bool HasSearchTerm => !String.IsNullOrWhiteSpace(m_searchTerm);
        public string SearchTerm
        {
            get => m_searchTerm;
            set 
            {
                var s = value ?? String.Empty;
                // The comparison is ordinal and case-sensitive, so changing "Foo" to "foo" still
                // triggers notifications and a refresh even though the lowercased term is the
                // same.
                if (m_searchTerm?.Equals(s) == true) return;
                m_searchTerm = s;
                OnPropertyChanged(nameof(SearchTerm));
                OnPropertyChanged(nameof(HasSearchTerm));
                // The returned Task is not awaited; the base implementation finishes its work
                // synchronously before returning.
                this.RefreshToolBox();
            }
        }
        public abstract Task<bool> Operate(IGarageTool tool);
        public abstract Task<bool> Operate(IGarageTool tool, IProgress<ProgressReport> reporter);
        protected virtual Task RefreshToolBox()
        {
            try
            {
                this.IsBusy = true;
                // Lowercasing and trimming here pairs with the lowercase match strings of the
                // tools; for example " Rhino " becomes "rhino" and matches a tool titled
                // "RhinoScript".
                var term = m_searchTerm.ToLower().Trim();
                m_items.ForEach(i => i.Match(term));
            }
            catch(Exception e)
            {
                // An exception from any tool's Match is logged and not rethrown, and tools after
                // the failing one are left with their previous Matched value.
                RhinoCode.Logger.Error($"Error refreshing garage tools | {e}");
            }
            finally { this.IsBusy = false; }
            return Task.CompletedTask;
        }
    }
}
