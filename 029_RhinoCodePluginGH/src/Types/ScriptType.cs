/*
 * Wraps a script as Grasshopper data, built from text or a URI when the base type's pending string
 * cast is resolved. A script counts as valid only when its language spec is not Any. It can be
 * cast into a library holding just that script, and it is saved through the writer under the key
 * "Value". A property grid proxy shows its language, text and source, and the Source field can
 * reload the script from a new location.
 */
using System;
using System.ComponentModel;
using System.Text;

using GH_IO.Serialization;
using GH_IO.Types;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH1;

namespace RhinoCodePluginGH.Types;

public sealed class ScriptType : BaseType<Grasshopper1Script>
{
    public override string TypeName => "Script";

    public override string TypeDescription => "Grasshopper script";


    public override bool IsValid => Value != null && Value.LanguageSpec  != LanguageSpec.Any;

    public ScriptType()
    {
        Value = new Grasshopper1Script();
    }

    public ScriptType(Grasshopper1Script script)
    {
        Value = script;
    }

    public override IGH_Goo Duplicate()
    {
        return new ScriptType(new Grasshopper1Script(Value));
    }

    protected override Grasshopper1Script CreateFromUri(Uri storageUri)
    {
        return new Grasshopper1Script(storageUri);
    }

    protected override Grasshopper1Script CreateFromText(string text)
    {
        return new Grasshopper1Script(text);
    }

    public override IGH_GooProxy EmitProxy()
    {
        return new ScriptTypeProxy(this);
    }

    /// <summary>
    /// In the property grid, Text and Source ask the grid to redraw every property when they
    /// change.
    /// </summary>
    private sealed class ScriptTypeProxy : GH_GooProxy<ScriptType>
    {
        public ScriptTypeProxy(ScriptType owner)
            : base(owner)
        {
        }

        [DisplayName("Language Spec")]
        [Description("Language spec of script")]
        [Category("Script")]
        public string LanguageSpec
        {
            get
            {
                if (Owner.IsValid)
                    return Owner.Value.LanguageSpec.ToString();
                return Rhino.Runtime.Code.Languages.LanguageSpec.Any.ToString();
            }
        }

        [Description("Contents of script")]
        [Category("Script")]
        [RefreshProperties(RefreshProperties.All)]
        public string Text
        {
            get
            {
                if (Owner.IsValid)
                    return Owner.Value.Text ?? string.Empty;
                return string.Empty;
            }
        }

        [Description("Source uri/path of script")]
        [Category("Script")]
        [RefreshProperties(RefreshProperties.All)]
        public string Source
        {
            get
            {
                // A script without a URI shows an empty source.
                if (Owner.IsValid)
                    return Owner.Value.Uri?.AbsoluteUri ?? string.Empty;
                return string.Empty;
            }
            set
            {
                // Only a valid script can be pointed at a new location; text that is not a URI
                // sets Value to null and makes the wrapper invalid.
                if (Owner.IsValid)
                {
                    if (value.ToUri() is Uri uri)
                        Owner.Value = new Grasshopper1Script(uri);
                    else
                        Owner.Value = null;
                }
            }
        }

        public override string FormatInstance()
        {
            if (Owner.IsValid)
                return Owner.Value.Title;
            return string.Empty;
        }
    }

    public override bool CastTo<Q>(ref Q target)
    {
        // Checks Value rather than IsValid, so a script with language Any still casts; the new
        // library takes the script's own language and holds only this script.
        if (Value != null && typeof(Q).IsAssignableFrom(typeof(ScriptLibraryType)))
        {
            var lib = new Grasshopper1ScriptLibrary(Value.LanguageSpec);
            lib.Add(Value);
            var libraryType = new ScriptLibraryType(lib);
            target = (Q)(object)libraryType;

            return true;
        }

        return base.CastTo(ref target);
    }

    public override string ToString()
    {
        if (IsValid)
        {
            // A Grasshopper-language script whose text is a binary archive gets a summary such as
            // "Script (path) - spec" in place of unreadable text; every other valid script prints
            // its text as it is.
            if (ScriptSpecs.Grasshopper.Matches(Value.LanguageSpec)
                && GH_ArchiveIO.IsBinaryArchive(StorageCharData.GetBytes(Value.Text)))
            {
                var builder = new StringBuilder("Script");

                if (Value.Uri is Uri sourceUri)
                {
                    builder.Append(" (");
                    builder.Append(sourceUri.ToNormPath());
                    builder.Append(")");
                }

                builder.Append(" - ");
                builder.Append(Value.LanguageSpec);
                return builder.ToString();
            }
            else
                return Value.Text;
        }

        return "Invalid " + TypeName;
    }

    public override bool Write(GH_IWriter writer)
    {
        bool success = base.Write(writer);
        // An invalid script, including one with language Any, writes only the base data.
        if (IsValid)
            writer.SetScript(nameof(Value), Value);

        return success;
    }

    public override bool Read(GH_IReader reader)
    {
        bool success = base.Read(reader);

        var script = new Grasshopper1Script();

        // If no script is stored under "Value", the current Value stays as it was.
        if (reader.TryGetScript(nameof(Value), ref script))
            Value = script;

        return success;
    }
}
