/*
 * Wraps a script library as Grasshopper data, building it from a URI when a pending string cast is
 * resolved as a path. It saves the library through the writer under the key "Value". A property
 * grid proxy shows the library, and its Source field can replace it. Duplicating goes through the
 * library's copy constructor.
 */
using System;
using System.ComponentModel;
using GH_IO.Serialization;
using GH_IO.Types;
using Grasshopper.Kernel.Types;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH1;

namespace RhinoCodePluginGH.Types;

public sealed class ScriptLibraryType : BaseType<Grasshopper1ScriptLibrary>
{
    public override string TypeName => "Script Library";

    public override string TypeDescription => "Collection of Grasshopper scripts in a specific language";

    public override bool IsValid => Value != null; 

    public ScriptLibraryType()
    {
        Value = new Grasshopper1ScriptLibrary();
    }

    public ScriptLibraryType(Grasshopper1ScriptLibrary scriptLib)
    {
        Value = scriptLib;
    }

    public override IGH_Goo Duplicate()
    {
        // Passes the current library through Grasshopper1ScriptLibrary's copy constructor instead
        // of handing over the same reference.
        return new ScriptLibraryType(new Grasshopper1ScriptLibrary(Value));
    }

    protected override Grasshopper1ScriptLibrary CreateFromUri(Uri storageUri)
    {
        return new Grasshopper1ScriptLibrary(storageUri);
    }

    protected override Grasshopper1ScriptLibrary CreateFromText(string text)
    {
        return Value;
    }

    public override IGH_GooProxy EmitProxy()
    {
        return new ScriptTypeProxy(this);
    }

    private sealed class ScriptTypeProxy : GH_GooProxy<ScriptLibraryType>
    {
        public ScriptTypeProxy(ScriptLibraryType owner)
            : base(owner)
        {
        }

        [Description("Source uri/path of library")]
        [Category("Library")]
        public string Source
        {
            get
            {
                // A library whose base equals the platform default RhinoCode.Base shows an empty
                // source.
                if (Owner.IsValid && !Owner.Value.Base.Equals(Rhino.Runtime.Code.RhinoCode.Base))
                    return Owner.Value.Base.ToString();
                return string.Empty;
            }
            set
            {
                // Text that parses as a URI replaces the library with one loaded from it; any
                // other text sets Value to null and makes the wrapper invalid.
                if (Owner.IsValid && value.ToUri() is Uri uri)
                    Owner.Value = new Grasshopper1ScriptLibrary(uri);
                else
                    Owner.Value = null;
            }
        }

        public override string FormatInstance()
        {
            if (Owner.IsValid)
                return Owner.Value.ToString();
            return string.Empty;
        }
    }

    public override string ToString()
    {
        if (IsValid)
            return string.Format("{0} ({1}) - {2}", TypeName, Value.Name, Value.LanguageSpec);

        return "Invalid " + TypeName;
    }

    public override bool Write(GH_IWriter writer)
    {
        bool success = base.Write(writer);
        // An invalid wrapper writes only the base data, so a later Read finds no library there and
        // leaves Value as it was.
        if (IsValid)
            writer.SetLibrary(nameof(Value), Value);

        return success;
    }

    public override bool Read(GH_IReader reader)
    {
        bool success = base.Read(reader);

        var scriptLibrary = new Grasshopper1ScriptLibrary();
        if (reader.TryGetLibrary(nameof(Value), ref scriptLibrary))
            Value = scriptLibrary;

        return success;
    }
}
