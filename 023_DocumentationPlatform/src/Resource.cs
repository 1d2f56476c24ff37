using System;

namespace DocumentationPlatform
{
    /// <summary>Represents a static asset that is considered to be part of a documentation project.</summary>
    public sealed class Resource : Content
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="Resource"/> class with the specified URI.
        /// </summary>
        /// <param name="uri">The URI to reference this resource with.</param>
        public Resource(string uri) : base(string.Empty, string.Empty, ProcessState.Finished, null, null) => Uri = uri;

        /// <summary>Gets the URI to reference this resource with.</summary>
        public string Uri { get; }

        /// <summary>Gets a string containing a template for the HTML body in this instance. This is always
        /// an HTML comment as resources by default cannot be rendered.</summary>
        protected override string BodyTemplate =>
            "<!-- Resource content does not have a body template -->";

        /// <summary>Generates the content HTML for this resource instance. This method is not available.</summary>
        /// <param name="database">The database containing this resource.</param>
        /// <param name="html">The HTML string to add the content to.</param>
        /// <returns>N/A</returns>
        /// <exception cref="NotImplementedException">This method should not be called on Resource content.</exception>
        protected override string InjectHtml(Database database, string html)
        {
            // Resources have no renderable body. Any path that renders content must exclude
            // Resource instances.
            throw new NotImplementedException("This method should not be called on Resource content.");
        }
    }
}
