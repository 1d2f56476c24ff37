/*
 * Wraps a Grasshopper GH_Archive as a contextual script definition that can be saved, reloaded and
 * exposed as a script component. The archive constructor stores the archive and its base64 binary
 * form in Text. It then pulls the description, an SVG icon and the input and output parameters
 * from the archive's definition chunks. Read and Write round-trip the id, parameters and optional
 * display fields, and Read rebuilds the archive from Text. The component view reports every
 * parameter with tree access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using GH_IO.Serialization;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Constraints;
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.GH1.IO;



 namespace RhinoCodePlatform.GH1 { 
     /// <summary>
     /// Always reports itself as contextual and as having a script, and keeps the archive both as
     /// an object and as base64 text.
     /// </summary>
     public class ScriptTemplateCTX : SourceCode, IScript, ICode, ISerializable, IEquatable<ICode>, IComparable<ICode>, IDisposable, IScriptArchive, RhinoCodePlatform.GH.IScriptComponent 
     {
        /// <summary>
        /// Subcategory name treated as the default, so Write leaves out the group entry when it
        /// matches.
        /// </summary>
        public const string DEFAULT_SUBCATEGORY = "Default";

        /// <summary>
        /// Deserialized archive; Text holds its base64 binary form, and Read rebuilds this field
        /// from Text.
        /// </summary>
        protected GH_Archive m_archive;

        /// <summary>
        /// Used by TryReadScript to get an empty instance that Read then fills.
        /// </summary>
        public ScriptTemplateCTX() { }

        /// <summary>
        /// Takes a contextual definition: the archive, kept in Text as base64 binary, its
        /// description and icon, and its contextual inputs and outputs.
        /// </summary>
        public ScriptTemplateCTX(Guid id, string title, GH_Archive archive)
        {
            Id = id;
            Title = title;
            m_archive = archive;
            Text = Convert.ToBase64String(archive.Serialize_Binary());

            // If the DEFINITION chunk or its properties chunk is missing, the null-conditional
            // yields null, the pattern fails and properties are skipped.
            if (archive.GetRootNode.FindChunk(GH_ArchiveIO.DEFINITION)?.FindChunk("DefinitionProperties") is GH_IReader defProps)
            {
                ReadDocumentProperties(defProps);
            }

            if (GH_ArchiveIO.TryGetDefinitionObjects(archive, out GH_IReader defObjects))
            {
                ReadDocumentParameters(defObjects);
            }
        }

        /// <summary>
        /// Logs any exception from Read and returns false with script left null, so callers never
        /// see a half-read template.
        /// </summary>
        public static bool TryReadScript(IReader reader, out IScriptArchive script)
        {
            script = null;
            try
            {
                ScriptTemplateCTX template = new ScriptTemplateCTX();
                template.Read(reader);
                script = template;
                return true;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error(string.Format("Error deserializing {0} | {1}", typeof(ScriptTemplateCTX), ex));
            }

            return false;
        }

        public override void Read(IReader reader)
        {
            // Text must hold base64 binary archive data by the time the decode below runs;
            // otherwise FromBase64String or Deserialize_Binary throws, which TryReadScript
            // catches.
            base.Read(reader);
            this.ReadId(reader, "id");
            this.ReadInputs(reader, "inputs");
            this.ReadOutputs(reader, "outputs");

            m_archive = new GH_Archive();
            m_archive.Deserialize_Binary(Convert.FromBase64String(Text));

            // Each optional key is applied only when present, so an absent key leaves the property
            // at its current value, such as null for NickName on a fresh instance.
            if (reader.TryReadString("nickname", out string nickName))
            {
                NickName = nickName;
            }

            if (reader.TryReadString("description", out string description))
            {
                Description = description;
            }

            // SubCategory, Exposure and Image are explicit interface members, so they are reached
            // through this interface-typed alias.
            IScriptArchive archive = this;
            if (reader.TryRead<ScriptImageSet>("image", out ScriptImageSet image))
            {
                archive.Image = image;
            }

            if (reader.TryReadString("group", out string group))
            {
                archive.SubCategory = group;
            }

            if (reader.TryReadEnum<ScriptExposure>("exposure", out ScriptExposure exposure))
            {
                archive.Exposure = exposure;
            }
        }

        public override void Write(IWriter writer)
        {
            base.Write(writer);
            this.WriteId(writer, "id");
            this.WriteInputs(writer, "inputs");
            this.WriteOutputs(writer, "outputs");

            // Empty values are skipped, which matches Read leaving the property unchanged when the
            // key is absent.
            if (!string.IsNullOrEmpty(NickName))
            {
                writer.WriteString("nickname", NickName);
            }

            if (!string.IsNullOrEmpty(Description))
            {
                writer.WriteString("description", Description);
            }

            IScriptArchive archive = this;
            if (archive.Image.HasImage)
            {
                writer.Write<ScriptImageSet>("image", archive.Image);
            }

            // A SubCategory of "Default" is not written, so reading it back into a fresh instance
            // leaves SubCategory null rather than "Default".
            if (!string.IsNullOrEmpty(archive.SubCategory) && archive.SubCategory != DEFAULT_SUBCATEGORY)
            {
                writer.WriteString("group", archive.SubCategory);
            }

            // Level1 is omitted from the output as the assumed exposure.
            if (archive.Exposure != ScriptExposure.Level1)
            {
                writer.WriteEnum<ScriptExposure>("exposure", archive.Exposure);
            }
        }

        public LanguageSpec LanguageSpec { get; set; }

        public override string Title
        {
            get
            {
                return base.Title;
            }

            set
            {
                // A null title is replaced with Code.DefaultTitle, so the title is never null
                // through this setter.
                base.Title = (value ?? Code.DefaultTitle);
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                // Null becomes an empty string, so the base64 decode in Read sees an empty string
                // instead of null.
                base.Text = (value ?? string.Empty);
            }
        }


        public IEnumerable<ScriptParam> Inputs
        {
            // Filters out any base entries that are not ScriptParam.
            get => base.Inputs.OfType<ScriptParam>();
            protected set => SetInputsArray(value.ToArray());
        }


        public IEnumerable<ScriptParam> Outputs
        {
            get => base.Outputs.OfType<ScriptParam>();
            protected set => SetOutputsArray(value.ToArray());
        }


        public ICollection<ILanguageLibrary> Libraries { get; set; }


        public ICollection<CompileReference> References { get; set; }


        public string LibraryBuildPath { get; set; }

        /// <summary>
        /// Exposes the base class Uri under the name Base.
        /// </summary>
        public Uri Base => base.Uri;

        public string Name
        {
            get
            {
                return base.Title;
            }

            // Writes base.Title directly, so unlike the Title setter it does not replace null with
            // the default title.
            set
            {
                base.Title = value;
            }
        }

        public string NickName { get; set; }

        public string Description
        {
            get
            {
                return base.Description;
            }

            set
            {
                base.Description = (value ?? string.Empty);
            }
        }


        public bool MarshInputs { get; set; }


        public bool MarshOutputs { get; set; }


        public bool MarshGuids { get; set; }


        /// <summary>
        /// Builds a new ScriptParameter for each entry on every enumeration and forces Access to
        /// Tree, whatever access the wrapped ScriptParam has.
        /// </summary>
        IEnumerable<IScriptParameter> RhinoCodePlatform.GH.IScriptComponent.Inputs => from p in base.Inputs.OfType<ScriptParam>()
                                                                 select new ScriptParameter(p)
                                                                 {
                                                                     Access = ScriptParamAccess.Tree
                                                                 };


        IEnumerable<IScriptParameter> RhinoCodePlatform.GH.IScriptComponent.Outputs => from p in base.Outputs.OfType<ScriptParam>()
                                                                  select new ScriptParameter(p)
                                                                  {
                                                                      Access = ScriptParamAccess.Tree
                                                                  };


        IEnumerable<ILanguageLibrary> RhinoCodePlatform.GH.IScriptComponent.SharedLibraries => Libraries;


        bool IScriptArchive.IsContextual => true;


        bool IScriptArchive.HasScript => true;


        string IScriptArchive.SubCategory { get; set; }


        ScriptExposure IScriptArchive.Exposure { get; set; }


        /// <summary>
        /// Starts as ScriptImageSet.Empty, so a fresh instance writes no image unless one is read
        /// or set.
        /// </summary>
        ScriptImageSet IScriptArchive.Image { get; set; } = ScriptImageSet.Empty;

        protected virtual void ReadDocumentProperties(GH_IReader defProps)
        {
            string description = defProps.GetString("Description");
            Description = description;

            // Starts empty so that a missing icon entry fails the SVG test below instead of
            // leaving a null string.
            string iconData = string.Empty;
            defProps.TryGetString("IconImageData", ref iconData);
            // The match is case-insensitive, so data containing "<SVG" is also accepted, while
            // data without the tag leaves Image unchanged.
            if (iconData.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The same SVG fills both slots of the SvgSet, and no rendered images are
                // supplied.
                Svg svg = new Svg(iconData);
                ((IScriptArchive)this).Image = new ScriptImageSet(new SvgSet(svg, svg), RenderedSet.Empty);
            }
        }

        protected virtual void ReadDocumentParameters(GH_IReader defObjects)
        {
            // Inputs and outputs are each replaced wholesale by the archive's definition objects,
            // not merged with existing ones.
            ScriptParam[] parameters = GH_ArchiveIO.GetInputs(defObjects).ToArray();
            SetInputsArray(parameters);
            parameters = GH_ArchiveIO.GetOutputs(defObjects).ToArray();
            SetOutputsArray(parameters);
        }

        protected void SetInputsArray(ScriptParam[] inputs)
        {
            base.Inputs = inputs;
        }

        protected void SetOutputsArray(ScriptParam[] outputs)
        {
            base.Outputs = outputs;
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(bool) does nothing here, so this only suppresses finalization and leaves
            // cleanup to overriding subclasses.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    } 
}
