using System;

namespace DocumentationPlatform
{
    /// <summary>
    /// Represents the EventArgs used to set up the fields of a new
    /// specification
    /// </summary>
    public sealed class SpecFieldsEventArgs : EventArgs
    {
        /// <summary>
        /// Spec must not be null; Assigned starts false so a caller can tell whether any handler
        /// filled the fields in.
        /// </summary>
        public SpecFieldsEventArgs(Spec spec)
        {
            Spec = spec ?? throw new ArgumentNullException(nameof(spec));
            Assigned = false;
        }

        /// <summary>
        /// The specification that is to be created, i.e. this is what the
        /// SpecFieldsEditor expects to be setup for use
        /// </summary>
        internal Spec Spec { get; }

        /// <summary>
        /// Contains a value that indicates if the procedure has been assigned
        /// some values via the AssignFields functions
        /// </summary>
        internal bool Assigned { get; set; }

        /// <summary>
        /// The Id of the specification
        /// </summary>
        public Guid SpecId => Spec.Id;

        /// <summary>
        /// Assigns the fields as extracted from the drag&amp;drop element and its
        /// name &amp; category information
        /// </summary>
        /// <param name="icon">The icon of the element (i.e. the preview)</param>
        /// <param name="name">The name of the element (path minus extention)</param>
        /// <param name="info">The comment of the .desc.txt file (tooltip)</param>
        /// <param name="category">The parent folder of the element</param>
        /// <param name="subcategory">The children folder</param>
        public void AssignFields(object icon,
            string name, string info, string category, string subcategory)
        {
            Spec.Icon = icon;
            Spec.Name = name;
            Spec.Category = category;
            Spec.SubCategory = subcategory;
            Assigned = true;

            // The tooltip placeholder is only replaced when there is text to put in; otherwise
            // "[tooltip]" stays in the content as it is.
            if (!string.IsNullOrWhiteSpace(info))
            {
                // Checking both sections first avoids rewriting either content string when neither
                // mentions the placeholder.
                bool mentioned =
                    Spec.ContentSimple.Contains("[tooltip]") ||
                    Spec.ContentAdvanced.Contains("[tooltip]");

                if (mentioned) Spec.FindReplaceContent(
                    "[tooltip]", info);
            }
        }
    }
}
