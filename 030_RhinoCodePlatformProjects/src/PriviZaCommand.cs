/*
 * A project command that holds a script or Grasshopper definition, either referenced by Uri or
 * embedded as base64 Text. Alongside the source it keeps a kind, description, help links, a
 * no-repeat flag and a UI box model. CreateBuildCommand copies the command and then embeds the
 * source, which clears the Uri. Write leaves out every property still at its default, and Read
 * keeps the constructor defaults when a key is missing, so both sides have to agree on those
 * defaults.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;
using System;

namespace RhinoCodePlatform.Projects
{
    public class PriviZaCommand : PriviZaProjectCode
    {
        protected UriSet m_helpURL = UriSet.Empty;

        public PriviZaCommandKind Kind { get; set; }

        /// <summary>
        /// Hides the base property so that null is stored as an empty string, which Write then
        /// skips as blank.
        /// </summary>
        public new string Description
        {
            get => base.Description;
            set => base.Description = value ?? string.Empty;
        }

        /// <summary>
        /// Null is stored as UriSet.Empty, so Write's comparison against Empty also covers a
        /// cleared value.
        /// </summary>
        public UriSet HelpURL
        {
            get => m_helpURL;
            set => m_helpURL = value ?? UriSet.Empty;
        }

        /// <summary>
        /// Gets or sets whether the build command does not repeat
        /// </summary>
        public bool DoNotRepeat { get; set; }

        /// <summary>
        /// Gets the command button model.
        /// </summary>
        public PriviZaUIBox Box { get; protected set; }

        /// <summary>
        /// Parameterless constructor for deserialization; Kind stays at its default until Read
        /// finds a "kind" key.
        /// </summary>
        [DataConstructor]
        protected PriviZaCommand()
        {
            Box = new PriviZaUIBox(Guid.NewGuid());
        }

        protected PriviZaCommand(PriviZaCommandKind kind, LanguageSpec spec, Uri uri, string title) : base(spec, uri, title)
        {
            Kind = kind;
            Box = new PriviZaUIBox(Guid.NewGuid());
        }

        protected PriviZaCommand(PriviZaCommandKind kind, LanguageSpec spec, Uri uri, string title, Guid id)
            : base(spec, uri, title)
        {
            // An explicit id must be non-empty; passing Guid.Empty throws instead of falling back
            // to a generated id.
            if (Guid.Empty == id)
            {
                throw new ArgumentException("id can not be empty.");
            }

            Id = id;
            Kind = kind;
            Box = new PriviZaUIBox(Guid.NewGuid());
        }

        protected PriviZaCommand(PriviZaCommandKind kind, PriviZaProjectCode code) : base(code)
        {
            Kind = kind;
            Box = new PriviZaUIBox(Guid.NewGuid());
        }

        /// <summary>
        /// Copy constructor used by Clone and CreateBuildCommand; it copies Description and HelpURL
        /// through their setters, which normalise null.
        /// </summary>
        protected PriviZaCommand(PriviZaCommand code) : base((PriviZaProjectCode)code)
        {
            Kind = code.Kind;
            Description = code.Description;
            HelpURL = code.HelpURL;
            DoNotRepeat = code.DoNotRepeat;
            Box = code.Box;
        }

        public PriviZaCommand(PriviZaCommandKind kind, Uri uri) : base(uri)
        {
            Kind = kind;
            Box = new PriviZaUIBox(Guid.NewGuid());
        }

        public PriviZaCommand(PriviZaCommandKind kind, Uri uri, string name) : base(uri, name)
        {
            Kind = kind;
            Box = new PriviZaUIBox(Guid.NewGuid());
        }

        public PriviZaCommand(Rhino.Runtime.Code.ICode code) : base(code)
        {
            Box = new PriviZaUIBox(Guid.NewGuid());
        }

        public override ProjectCode Clone() => new PriviZaCommand(this);

        /// <summary>
        /// Works on a copy, so the original command keeps its Uri while the build command carries
        /// its source inline.
        /// </summary>
        public PriviZaCommand CreateBuildCommand()
        {
            var command = new PriviZaCommand(this);
            command.EmbedSource();
            return command;
        }

        #region Code

        public void SetLanguageSpec(LanguageSpec spec)
        {
            LanguageSpec = spec;
        }

        /// <summary>
        /// The placeholder Uri only carries the extension that matches IsBinarySource (.gh or
        /// .ghx), so consumers can tell the format. The path does not point to a real file.
        /// </summary>
        protected override StorageState GetStorageStateFromText()
        {
            var uri = new Uri(IsBinarySource ? "file:///script.gh" : "file:///script.ghx");

            if (this.HasText())
            {
                // Text holds base64, so it is decoded back to raw bytes and marked Saved.
                return new StorageState(uri, StorageData.FromBase64(Text), StorageEvent.Saved);
            }

            return StorageState.Init(uri);
        }

        /// <summary>
        /// Moves the source from the Uri's storage into Text and then drops the Uri. After this,
        /// HasUri is false, so Write emits the "binary" flag for binary sources.
        /// </summary>
        protected void EmbedSource()
        {
            // Already-embedded text is left untouched, and the Uri is not cleared in that case.
            if (this.HasText()) return;

            var data = Uri.GetStorage().Load().Data;

            // Text-form Grasshopper data (.ghx) has its BOM stripped before encoding; binary
            // archives and other sources are encoded byte for byte.
            if (IsGrasshopper && !IsBinarySource)
            {
                //force text to be stored without BOM
                Text = new StorageCharData(data).WithoutBOM().ToBase64();
            }
            else
            {
                Text = data.ToBase64();
            }

            Uri = null;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads the base fields and text first, because the binary detection and spec fix-up below
        /// depend on Text, Uri and LanguageSpec.
        /// </summary>
        public override void Read(IReader reader)
        {
            base.Read(reader);

            this.ReadText(reader, "text");

            // The binary flag only matters for embedded sources; a Uri-backed source takes its
            // format from the referenced file.
            if (!this.HasUri())
            {
                if (reader.TryReadBoolean("binary", out bool isBinarySource))
                {
                    IsBinarySource = true;
                }
                else if (IsGrasshopper1 && this.HasText())
                {
                    // When no flag was stored, Grasshopper 1 text is checked by inspecting the
                    // decoded archive bytes.
                    IsBinarySource = GH_ArchiveIO.IsBinaryArchive(StorageData.FromBase64(Text).Bytes);
                }
            }

            if (reader.TryReadEnum("kind", out PriviZaCommandKind type))
            {
                Kind = type;
            }

            if (reader.TryReadString("description", out string description))
            {
                Description = description;
            }

            if (reader.TryRead("helpUri", out UriSet helpUri))
            {
                HelpURL = helpUri;
            }

            if (reader.TryReadBoolean("doNotRepeat", out bool doNotRepeat))
            {
                DoNotRepeat = doNotRepeat;
            }

            // A generic Grasshopper spec is narrowed to Grasshopper1 after reading.
            if (ScriptSpecs.Grasshopper.Matches(LanguageSpec))
            {
                LanguageSpec = ScriptSpecs.Grasshopper1;
            }

            if (reader.TryRead("box", out PriviZaUIBox box))
            {
                Box = box;
            }
        }

        /// <summary>
        /// Every optional key below is written only when it differs from the default that Read
        /// assumes when the key is absent.
        /// </summary>
        public override void Write(IWriter writer)
        {
            base.Write(writer);

            this.WriteText(writer, "text");

            // This mirrors Read: "binary" is written only for embedded, binary sources.
            if (!this.HasUri() && IsBinarySource)
            {
                writer.WriteBoolean("binary", true);
            }

            // Normal is the omitted default, so an absent "kind" key must read back as Normal.
            if (Kind != PriviZaCommandKind.Normal)
            {
                writer.WriteEnum("kind", Kind);
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                writer.WriteString("description", Description);
            }

            if (HelpURL != UriSet.Empty)
            {
                writer.Write("helpUri", HelpURL);
            }

            if (DoNotRepeat)
            {
                writer.WriteBoolean("doNotRepeat", DoNotRepeat);
            }

            if (Box != PriviZaUIBox.None)
            {
                writer.Write("box", Box);
            }
        }

        #endregion
    }
}
