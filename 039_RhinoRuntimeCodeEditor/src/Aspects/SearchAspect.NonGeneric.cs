/*
 * Holds the search criteria of a search aspect and raises a property-changed notification whenever
 * the assigned criteria differ from the current ones.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Base class for implementing <see cref="ISearchAspect"/>.
    /// </summary>
    public abstract class SearchAspect
        : Aspect, ISearchAspect
    {
        #region fields...
        protected SearchTrayCriteria m_criteria
            = SearchTrayCriteria.None;
        #endregion

        #region properties...
        public SearchTrayCriteria Criteria
        {
            get { return m_criteria; }
            set
            {
                // Assigning a value equal to the current one raises no notification.
                if (m_criteria != value)
                {
                    // A null assignment is stored as SearchTrayCriteria.None, so this setter never
                    // leaves the field null.
                    m_criteria = value ?? SearchTrayCriteria.None;
                    OnPropertyChanged(nameof(Criteria));
                }
            }
        }
        #endregion
    }
}
