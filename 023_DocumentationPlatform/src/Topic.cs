/*
 * Holds one documentation topic (title, category, keywords, and a simple and an advanced body),
 * saves it to and loads it from a keyed file, and renders it to HTML. The constructor fills in
 * defaults for blank fields, so the other members never see a null title, category, body or
 * keyword list. SaveToFile and LoadFromFile use the same key names and the same "|" separator for
 * list fields, so any change to one must be made in the other. BodyTemplate produces placeholders,
 * and InjectHtml replaces the title and body ones with processed content.
 */
using System;
using System.IO;
using System.Text;
using DocumentationPlatform.Display;

namespace DocumentationPlatform
{
    public sealed class Topic : Content
    {
        public const string Extension = ".topic";
        public const string FileType = "In-Depth Topic";
        private static readonly char Slash = Path.DirectorySeparatorChar;

        public string Title { get; }
        /// <summary>
        /// Keeps only letters, digits and underscores, so "My Topic: v2!" becomes "MyTopicv2";
        /// SuggestedFilePath uses it as the file name.
        /// </summary>
        public string TitleClean
        {
            get
            {
                var sb = new StringBuilder(Title.Length);
                foreach (char c in Title)
                {
                    if (char.IsLetterOrDigit(c)) sb.Append(c);
                    else if (c == '_') sb.Append(c);
                }
                return sb.ToString();
            }
        }
        public string Category { get; }
        public Strings Keywords { get; }
        public string ContentSimple { get; }
        public string ContentAdvanced { get; }

        /// <summary>
        /// Joins the Keywords, Internal and External lists into one value on save; LoadFromFile
        /// passes the same separator back to the file indexer.
        /// </summary>
        private const string Separator = "|";
        private const string KeySimple = "Simple";
        private const string KeyAdvanced = "Advanced";

        public Topic(
            string title,
            string category,
            string contentSimple = null,
            string contentAdvanced = null,
            Strings keywords = null,
            Strings internals = null,
            Strings externals = null,
            string author = null,
            string notes = null,
            ProcessState state = ProcessState.Write)
            : base(notes, author, state, internals, externals)
        {
            // Default any missing fields
            if (string.IsNullOrWhiteSpace(title)) title = "Untitled";
            // Whitespace-only input counts as missing. The bodies become empty strings rather than
            // null.
            if (string.IsNullOrWhiteSpace(category)) category = "Unsorted";
            if (string.IsNullOrWhiteSpace(contentSimple)) contentSimple = string.Empty;
            if (string.IsNullOrWhiteSpace(contentAdvanced)) contentAdvanced = string.Empty;

            Title = title;
            Category = category;
            ContentSimple = contentSimple;
            ContentAdvanced = contentAdvanced;
            Keywords = keywords ?? new Strings();
        }

        /// <summary>
        /// Example with "/" as the separator: directory "docs/" and title "Intro Guide" give
        /// "docs//IntroGuide.topic", and the doubled slash is then collapsed to
        /// "docs/IntroGuide.topic".
        /// </summary>
        public string SuggestedFilePath(string directory)
        {
            // 1. Concatenate all separate components
            string path = directory + Slash +
                TitleClean + Extension;

            // 2. Replace all repeating slashes with single slashes
            string doubeSlah = $"{Slash}{Slash}";
            return path.Replace(doubeSlah, $"{Slash}");
        }

        public void SaveToFile(string path)
        {
            // Creates the target folder first, so saving into a directory that does not exist yet
            // still works.
            string folder = Path.GetDirectoryName(path);
            if (folder != null && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // Keys and values are parallel arrays matched by position. A new field needs an entry
            // in both arrays at the same index, and a read in LoadFromFile.
            string[] keys =
            {
                "Title", "Category", KeySimple, KeyAdvanced,
                "Keywords", "Internal", "External", "Author", "Notes",
                "State"
            };

            string[] values =
            {
                Title, Category, ContentSimple, ContentAdvanced,
                string.Join(Separator, Keywords.Values),
                string.Join(Separator, Internal.Values),
                string.Join(Separator, External.Values),
                Author, Notes, State.ToString()
            };

            KeyedFile file = new KeyedFile(keys, values);
            file.SaveToFile(path);

            // Only a topic with no path yet is bound to the saved one. Saving a copy elsewhere
            // leaves FilePath unchanged.
            if (string.IsNullOrEmpty(FilePath))
                FilePath = path;
        }

        public static Topic LoadFromFile(string path)
        {
            KeyedFile file = KeyedFile.LoadFromFile(path);

            // Here a null title or category from the file becomes to-do text, while a blank value
            // reaches the constructor and gets its defaults.
            ProcessState state = ParseProcessState(file["State"]);
            var topic = new Topic(
                file["Title"] ?? "To-do: pick title",
                file["Category"] ?? "To-do: pick category",
                file[KeySimple],
                file[KeyAdvanced],
                file["Keywords", Separator],
                file["Internal", Separator],
                file["External", Separator],
                file["Author"],
                file["Notes"],
                state);

            // Set unconditionally, so a loaded topic always refers to the file it was read from.
            topic.FilePath = path;

            return topic;
        }

        /// <summary>
        /// Builds five div sections, each holding a triple-brace placeholder that InjectHtml
        /// replaces with real content.
        /// </summary>
        protected override string BodyTemplate
        {
            get
            {
                var html = new HtmlBuilder(includeHtmlCode: false);

                using (html.SingleSpan("div", ("class", "topic-title")))
                    html.Append("{{{title}}}");

                using (html.SingleSpan("div", ("class", "content-simple")))
                    html.Append("{{{simple}}}");

                using (html.SingleSpan("div", ("class", "content-advanced")))
                    html.Append("{{{advanced}}}");

                using (html.SingleSpan("div", ("class", "internals")))
                    html.Append("{{{internals}}}");

                using (html.SingleSpan("div", ("class", "externals")))
                    html.Append("{{{externals}}}");

                return html.ToString();
            }
        }

        /// <summary>
        /// One FigureNumbering instance processes both bodies. Captions are handled in both bodies
        /// before references are repaired in either. Both are then converted by the database, and
        /// only the advanced body is wrapped in its frame before the placeholders are replaced.
        /// </summary>
        protected override string InjectHtml(Database database, string html)
        {
            var numbering = new FigureNumbering();

            string simple = numbering.ProcessFigureCaptions(ContentSimple, out _);
            string advanced = numbering.ProcessFigureCaptions(ContentAdvanced, out _);
            simple = numbering.RepairReferences(simple, out _);
            advanced = numbering.RepairReferences(advanced, out _);

            simple = database.ContentToHtml(simple, Array.Empty<string>());
            advanced = database.ContentToHtml(advanced, Array.Empty<string>());

            advanced = HtmlBuilder.ConstructAdvancedFrame(advanced);
            html = html.Replace("{{{title}}}", Title);
            html = html.Replace("{{{simple}}}", simple);
            html = html.Replace("{{{advanced}}}", advanced);
            return html;
        }
    }
}
