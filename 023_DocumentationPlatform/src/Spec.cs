using System;
using System.Collections.Generic;
using System.Text;
using DocumentationPlatform.Display;

namespace DocumentationPlatform
{
    /// <summary>
    /// A specification adds two content sections, keywords and example files to the shared Content
    /// fields, and renders itself through BodyTemplate and InjectHtml.
    /// </summary>
    public sealed class Spec : Content
    {
        #region Constructor

        public Spec(
            Guid id,
            string contentSimple = null,
            string contentAdvanced = null,
            Strings keywords = null,
            Strings examples = null,
            Strings internals = null,
            Strings externals = null,
            string author = null,
            string notes = null,
            ProcessState state = ProcessState.Write) : base(notes, author, state, internals, externals)
        {
            // Blank or whitespace-only content is stored as an empty string, so later Contains,
            // Replace and Split calls never see null.
            if (string.IsNullOrWhiteSpace(contentSimple))
                contentSimple = string.Empty;
            if (string.IsNullOrWhiteSpace(contentAdvanced))
                contentAdvanced = string.Empty;

            Id = id;
            ContentSimple = contentSimple;
            ContentAdvanced = contentAdvanced;
            // Null lists become empty collections so Count and Values can be used without null
            // checks.
            Keywords = keywords ?? new Strings();
            Examples = examples ?? new Strings();
        }

        #endregion
        #region Fields

        /// <summary>
        /// The file extension of specifications
        /// </summary>
        public const string Extension = ".spec";

        /// <summary>
        /// The name of the generic specification file type
        /// </summary>
        public const string FileType = "Component Specification";

        /// <summary>
        /// The path separator of the Examples and keyword properties of a
        /// specification
        /// </summary>
        private const string Separator = "|";

        /// <summary>
        /// These keys must match the ones LoadFromFile reads; renaming one makes files saved before
        /// the change load that field as missing.
        /// </summary>
        private const string KeySimple = "Simple";
        private const string KeyAdvanced = "Advanced";
        private const string KeyKeywords = "Keywords";

        /// <summary>
        /// Contains the formatted markup required to display the "Location"
        /// element of a specification
        /// </summary>
        public const string HtmlLocationKey = "{{{spec-location}}}";

        /// <summary>
        /// Contains the formatted markup required to display the "Id"
        /// element of a specification
        /// </summary>
        public const string HtmlIdentifierKey = "{{{spec-id}}}";

        /// <summary>
        /// Contains the formatted markup required to display the "Preview"
        /// section of a specification
        /// </summary>
        public const string HtmlPreviewImageKey = "{{{spec-preview}}}";

        #endregion
        #region Properties

        /// <summary>
        /// The Guid of a specification
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// The array of key words (search terms) of a specification
        /// </summary>
        public Strings Keywords { get; }

        /// <summary>
        /// Finds and replaces strings in the ContentSimple &amp; ContentAdvanced
        /// object
        /// </summary>
        /// <param name="find"></param>
        /// <param name="replace"></param>
        public void FindReplaceContent(string find, string replace)
        {
            // Null replacement text is treated as empty, so the placeholder is removed rather than
            // failing the Replace call.
            if (!string.IsNullOrEmpty(ContentSimple))
                ContentSimple = ContentSimple.Replace(find,
                    replace ?? string.Empty);
            if (!string.IsNullOrEmpty(ContentAdvanced))
                ContentAdvanced = ContentAdvanced.Replace(find,
                    replace ?? string.Empty);
        }

        #region Content

        /// <summary>
        /// Contains the content that provides a simple overview of the
        /// specification &amp; its intended purpose
        /// </summary>
        public string ContentSimple { get; private set; }

        /// <summary>
        /// Contains the content that provides an advanced and detailed
        /// description of the specification &amp; its design
        /// </summary>
        public string ContentAdvanced { get; private set; }

        #endregion

        /// <summary>
        /// The example files (icons) that belong to a specification
        /// </summary>
        public Strings Examples { get; }

        /// <summary>
        /// The icon object of a specification
        /// </summary>
        public object Icon { get; set; }

        /// <summary>
        /// The name of a specification
        /// </summary>
        public string Name { get; set; }

        #region Hierarchy

        /// <summary>
        /// The category of a specification
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The subcategory of a specification
        /// </summary>
        public string SubCategory { get; set; }

        /// <summary>
        /// Returns the name of the specification if available, otherwise the
        /// specification Guid
        /// </summary>
        public string SafeName =>
            string.IsNullOrWhiteSpace(Name)
            ? Id.ToString()
            : Name;

        #endregion
        #endregion
        #region Methods

        /// <summary>
        /// Saves a specification to file
        /// </summary>
        /// <param name="path">The target file path</param>
        /// <exception cref="ArgumentNullException" />
        public void SaveToFile(string path)
        {
            // GetDirectoryName returns null for a root path, and then no directory is created.
            string dir = System.IO.Path.GetDirectoryName(path);
            if (dir != null && !System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);

            // Keys and values are parallel arrays, so the order of both must stay in step.
            string[] keys = new string[]
            {
                "Id", KeySimple, KeyAdvanced, KeyKeywords, "Examples", "Internal", "External", "Author", "Notes", "State"
            };
            string[] values = new string[]
            {
                Id.ToString(),
                ContentSimple,
                ContentAdvanced,
                string.Join(Separator, Keywords.Values),
                string.Join(Separator, Examples.Values),
                string.Join(Separator, Internal.Values),
                string.Join(Separator, External.Values),
                Author,
                Notes,
                State.ToString()
            };
            KeyedFile file = new KeyedFile(keys, values);
            file.SaveToFile(path);

            // FilePath is only set on the first save; saving to another path later leaves it
            // pointing at the earlier file.
            if (string.IsNullOrEmpty(FilePath))
                FilePath = path;
        }

        /// <summary>
        /// Loads a specification from file
        /// </summary>
        /// <param name="path">The file path of the specification</param>
        /// <returns>
        /// A specification object, or null if the file doesn't exist or
        /// could not be read successfully
        /// </returns>
        /// <exception cref="ArgumentNullException" />
        public static Spec LoadFromFile(string path)
        {
            KeyedFile file = KeyedFile.LoadFromFile(path);
            // State is parsed before the Id so that an Id parse failure does not stop the state
            // from being read.
            ProcessState state = ParseProcessState(file["State"]);
            Guid guid;
            try
            {
                // A missing or malformed Id becomes Guid.Empty instead of failing the load, so
                // several unreadable files can share the same empty id.
                guid = Guid.Parse(file["Id"]);
            }
            catch
            {
                guid = Guid.Empty;
            }
            return new Spec(
                guid,
                file[KeySimple],
                file[KeyAdvanced],
                (Strings)file[KeyKeywords, Separator],
                (Strings)file["Examples", Separator],
                (Strings)file["Internal", Separator],
                (Strings)file["External", Separator],
                file["Author"],
                file["Notes"],
                state)
            { FilePath = path };
        }

        /// <summary>
        /// Loads the specification id from file for the purpose of mapping
        /// a file path to an id. A filepath is mapped by database in various
        /// circumstances, for example when source files are changed. Loading
        /// the whole spec file instead of just the ID would be too
        /// performance hunting.
        /// </summary>
        /// <param name="path">The file path of the specification</param>
        /// <returns>
        /// The Guid of the specification, or an empty Guid if the file
        /// doesn't exist or could not be read succesfully
        /// </returns>
        /// <exception cref="ArgumentNullException" />
        public static Guid LoadIdFromFile(string path)
        {
            // Any failure here, including a missing file or a bad Id, is reported as Guid.Empty.
            try
            {
                KeyedFile file = KeyedFile.LoadFromFile(path);
                return Guid.Parse(file["Id"]);
            }
            catch { return Guid.Empty; }
        }

        #region HTML

        #region Template

        /// <summary>
        /// The body template of a specification
        /// </summary>
        protected override string BodyTemplate
        {
            get
            {
                // The template only holds {{{...}}} placeholders; InjectHtml replaces them with
                // rendered content afterwards.
                HtmlBuilder builder = new HtmlBuilder(
                    includeHtmlCode: false);
                #region Title

                using (builder.SingleSpan("div",
                    ("class", "spec-title")))
                {
                    builder.Append("{{{title}}}");
                    // -> title
                }

                #endregion
                #region Identity

                using (builder.SingleSpan("div",
                    ("class", "spec-id")))
                {
                    builder.Append(HtmlIdentifierKey);
                    // -> spec-id
                }

                #endregion
                #region Preview

                using (builder.SingleSpan("div",
                    ("class", "shrink-preview")))
                {
                    builder.Append(HtmlPreviewImageKey);
                    // -> spec-preview
                }

                #endregion
                #region Simple

                using (builder.MultiSpan("div",
                    ("class", "content-simple")))
                {
                    builder.Append("{{{simple}}}");
                    // -> simple
                }

                #endregion
                #region Advanced

                // The advanced frame is left out when there is no advanced text, so the page has
                // no empty section.
                if (!string.IsNullOrWhiteSpace(ContentAdvanced))
                    using (builder.MultiSpan("div",
                        ("class", "content-advanced")))
                    {
                        builder.Append("{{{advanced}}}");
                        // -> advanced
                    }

                #endregion
                #region Examples

                // Examples get no wrapper div here because CreateExamplesHtml builds its own
                // containers, or a comment when there are none.
                builder.AppendLine("{{{examples}}}");

                #endregion
                #region Internals

                // The internals and externals blocks are only emitted when their lists have
                // entries; those placeholders are not filled in by InjectHtml.
                if (Internal.Count > 0)
                    using (builder.SingleSpan("div",
                        ("class", "internals")))
                    {
                        builder.Append("{{{internals}}}");
                        // -> internals
                    }

                #endregion
                #region Externals

                if (External.Count > 0)
                    using (builder.SingleSpan("div",
                        ("class", "externals")))
                    {
                        builder.Append("{{{externals}}}");
                        // -> externals
                    }

                #endregion
                return builder.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Injects variable HTML code into the specification HTML template
        /// </summary>
        /// <param name="database"></param>
        /// <param name="html"></param>
        /// <returns></returns>
        protected override string InjectHtml(Database database, string html)
        {
            // preview
            string preview = string.Format("![object preview](obj={0})", Id);
            preview = database.ContentToHtml(preview);
            // Hotspot type names that match no term get a null link.
            preview = Display.ParameterHotSpot.Wrap(preview, database.ResolveParameterHotSpots(Id),
                (typeName) => { Term term = database.FindTerm(typeName, true); return term != null ? Database.CreateLink(term) : null; },
                (md) => database.InlineToHtml(md));

            // simple
            string content = ContentSimple;

            // advanced
            string advanced = ContentAdvanced;

            // presets for
            content = ReplacePresetCodes(database, content);
            // Preset lines must be expanded before figure numbering and markdown conversion,
            // because the inserted lists and tables are markdown too.
            advanced = ReplacePresetCodes(database, advanced);

            // figure numbering
            Display.FigureNumbering find = new Display.FigureNumbering();
            // One FigureNumbering object handles both sections, so figure numbers continue from
            // the simple section into the advanced one.
            content = find.ProcessFigureCaptions(content, out _);
            advanced = find.ProcessFigureCaptions(advanced, out _);

            // repair internal references
            int h;
            // Reference repair runs after all captions are numbered, so references can point to
            // figures in either section.
            content = find.RepairReferences(content, out h);
            advanced = find.RepairReferences(advanced, out h);

            // finally to html
            content = database.ContentToHtml(content);
            advanced = database.ContentToHtml(advanced);

            // The advanced frame is built even when the advanced text is empty; the template then
            // has no placeholder for it and the result is unused.
            advanced = HtmlBuilder.ConstructAdvancedFrame(advanced);

            // SafeName falls back to the Id, so a spec without a name still gets a title.
            html = html.Replace("{{{title}}}", SafeName);
            html = html.Replace(HtmlIdentifierKey, Id.ToString());
            html = html.Replace(HtmlPreviewImageKey, preview);

            html = html.Replace("{{{simple}}}", content);
            html = html.Replace("{{{advanced}}}", advanced);
            html = html.Replace("{{{examples}}}", CreateExamplesHtml(database));

            return html;
        }

        /// <summary>
        /// "Presets for list elements", replaces tables on spec layouts with
        /// the list of presets they are connected with ("Converter for...")
        /// </summary>
        /// <param name="database"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private string ReplacePresetCodes(Database database, string text)
        {
            // normalise line endings
            if (text.Contains("\n"))
                text = text.Replace("\r", string.Empty);
            else if (text.Contains("\r"))
                text = text.Replace("\r", "\n");

            // After normalising, every line break is a single '\n', so splitting on it gives one
            // entry per source line.
            string[] lines = text.Split(new char[] { '\n' });
            bool changed = false;

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                StringAgent agent;
                agent.line = lines[i].Trim();

                bool success = false;
                // A list item such as "- presets for input 2" becomes a preset list, while a table
                // row starting with "|" becomes a preset table.
                if (agent.Skip("-") || agent.Skip("*"))
                {
                    if (agent.Skip("presets for "))
                    {
                        if (agent.Skip("input "))
                        {
                            // Inputs and outputs are numbered from 1 in the text but passed
                            // zero-based, with -1 for the side that is not asked for; "input 2"
                            // resolves input index 1.
                            if (int.TryParse(agent.line, out int id) && id > 0)
                            {
                                success = true;
                                string preset = database.ResolvePresetList(Id, id - 1, -1);
                                // A preset that cannot be found is replaced by a visible warning
                                // line rather than being dropped quietly.
                                if (!string.IsNullOrWhiteSpace(preset)) builder.AppendLine(preset);
                                else builder.AppendLine(string.Format("⚠\uFE0F Preset list for input {0} could not be found ⚠\uFE0F", id));
                            }
                        }
                        else if (agent.Skip("output "))
                        {
                            if (int.TryParse(agent.line, out int id) && id > 0)
                            {
                                success = true;
                                string preset = database.ResolvePresetList(Id, -1, id - 1);
                                if (!string.IsNullOrWhiteSpace(preset)) builder.AppendLine(preset);
                                else builder.AppendLine(string.Format("⚠\uFE0F Preset list for output {0} could not be found ⚠\uFE0F", id));
                            }
                        }
                    }
                }
                else if (agent.Skip("|"))
                {
                    // get rid of trailing pipes
                    agent.line = agent.line.TrimEnd(new char[] { '|' });

                    // In the table form, a name that is not "input" or "output" is read as a type
                    // name, for example "| presets for Foo.Bar |".
                    if (agent.Skip("presets for "))
                    {
                        if (agent.Skip("input "))
                        {
                            if (int.TryParse(agent.line, out int id) && id > 0)
                            {
                                success = true;
                                string preset = database.ResolvePresetTable(Id, id - 1, -1);
                                if (!string.IsNullOrWhiteSpace(preset)) builder.AppendLine(preset);
                                else builder.AppendLine(string.Format("⚠\uFE0F Preset list for input {0} could not be found ⚠\uFE0F", id));
                            }
                        }
                        else if (agent.Skip("output "))
                        {
                            if (int.TryParse(agent.line, out int id) && id > 0)
                            {
                                success = true;
                                string preset = database.ResolvePresetTable(Id, -1, id - 1);
                                if (!string.IsNullOrWhiteSpace(preset)) builder.AppendLine(preset);
                                else builder.AppendLine(string.Format("⚠\uFE0F Preset list for output {0} could not be found ⚠\uFE0F", id));
                            }
                        }
                        else if (agent.TryReadType(out string type))
                        {
                            success = true;
                            string preset = database.ResolvePresetTable(type);
                            if (!string.IsNullOrWhiteSpace(preset)) builder.AppendLine(preset);
                            else builder.AppendLine("⚠\uFE0F Preset list for type " + type + " could not be found ⚠\uFE0F");
                        }
                    }
                }

                // Lines that do not match are copied untrimmed so the markdown indentation is
                // kept.
                if (!success) builder.AppendLine(lines[i]);
                else changed = true;
            }
            // The original text is returned when nothing was replaced, which avoids the trailing
            // newline that AppendLine adds.
            if (changed) return builder.ToString();
            return text;
        }

        /// <summary>
        /// Creates the HTML of the example images and their hotspots
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        private string CreateExamplesHtml(Database database)
        {
            // An HTML comment keeps the examples placeholder from showing through as literal text
            // when there are no examples.
            if (Examples.Count == 0)
                return "<!-- No examples were provided with this spec. -->";

            string[] images = new string[Examples.Count];
            ImageHotSpot[][] hotspots = new ImageHotSpot[Examples.Count][];
            for (int i = 0; i < Examples.Count; i++)
            {
                images[i] = "![Example file " + Examples[i] + ".](file=" + Examples[i] + ")";
                images[i] = database.ContentToHtml(images[i]);
                // A null hotspot result becomes an empty array so the loop below does not need a
                // null check.
                hotspots[i] = database.ResolveExampleHotSpots(Examples[i])
                    ?? Array.Empty<ImageHotSpot>();
            }

            HtmlBuilder builder = new HtmlBuilder(includeHtmlCode: false);
            // append each image
            for (int i = 0; i < images.Length; i++)
            {
                using (builder.MultiSpan("div",
                    ("class", "image-container slab")))
                {
                    using (builder.MultiSpan("div",
                        ("class", "hotspot-container")))
                    {
                        // we add links to components
                        List<Guid> guids =
                            new List<Guid>();

                        // check for any hotspots that are supposed to
                        // be connected to the current component spec
                        for (int k = 0; k < hotspots[i].Length; k++)
                        {
                            // Hotspots pointing at this spec itself get no link.
                            if (hotspots[i][k].Id == Id)
                                continue;
                            // Link labels are numbered from 1 in order of first appearance, and a
                            // component that appears again reuses its number. For example,
                            // hotspots A, B, A get the labels 1, 2, 1.
                            int id = guids.IndexOf(hotspots[i][k].Id);
                            // if the component is already here &
                            //  we should connect to it again, there
                            //  is no need to add another link
                            if (id >= 0) id += 1;
                            else
                            {
                                guids.Add(hotspots[i][k].Id);
                                id = guids.Count;
                            }

                            hotspots[i][k].AppendToHtml(
                                builder, id.ToString());
                        }

                        // Adding the class by string replacement assumes the converter writes a
                        // lowercase "<img" tag.
                        builder.AppendLine(images[i].Replace(
                            "<img", "<img class=\"example-image\""));
                        // -> caption (markdown can't be wrapped in HTML
                        //    tags properly or correctly at all, i.e. to
                        //    get tooltips to display correctly)
                    }

                    // check for any caption
                    try
                    {
                        // Any failure while resolving a caption is swallowed, so the image is
                        // still shown without one.
                        string cap = database.ResolveExampleCaption(
                                Examples[i]);

                        // if provided output HTML
                        if (!string.IsNullOrWhiteSpace(cap))
                        {
                            using (builder.SingleSpan("span",
                                ("class", "image-caption")))
                            {
                                builder.Append(cap);
                            }
                        }
                    }
                    catch { }
                }
                builder.AppendSpacer();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Line cursor used by ReplacePresetCodes
        /// </summary>
        private struct StringAgent
        {
            public string line;

            public bool Skip(string code)
            {
                // The prefix is matched without regard to case, but the length of code is used to
                // cut it off, which assumes lowercasing does not change the length.
                if (line.ToLowerInvariant().StartsWith(code.ToLowerInvariant()))
                {
                    // Leading spaces are removed after each match, so "presets for  input 3" still
                    // parses.
                    line = line.Substring(code.Length).TrimStart(new char[] { ' ' });
                    return true;
                }
                return false;
            }

            public bool TryReadType(out string type)
            {
                type = null;
                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < line.Length; i++)
                {
                    char carc = line[i];
                    if (char.IsWhiteSpace(carc))
                    {
                        if (builder.Length > 0) break; else continue;
                    }
                    // A type name is letters, digits, '.' and '_'; whitespace before it is skipped
                    // and it ends at the first other character.
                    if (carc != '.' && carc != '_' && !char.IsLetterOrDigit(carc))
                        break;
                    builder.Append(carc);
                }

                // A token that starts with a digit is not taken as a type name.
                if (builder.Length > 0 && !char.IsDigit(builder[0]))
                {
                    type = builder.ToString();
                    // The remaining line is cut by the token length, so any whitespace skipped
                    // before the token is wrongly counted; the caller does not use the remainder.
                    line = line.Substring(builder.Length);
                    return true;
                }
                return false;
            }
        }

        #endregion
        #endregion
    }
}
