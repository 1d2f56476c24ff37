/*
 * Base for script-valued Grasshopper data that accepts strings in two steps. CastFrom only stores
 * the string and flags a pending cast. A later call to CastFromSourceAsPath or
 * CastFromSourceAsText builds the value through the subclass factory and clears the flag.
 */
using System;

using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.GH;

namespace RhinoCodePluginGH.Types;

public abstract class BaseType<TValue> : GH_Goo<TValue>
    where TValue : IScriptType
{
    public bool AwaitingDelayedCast { get; private set; }

    private string CastSource
    {
        get;
        set;
    }


    public void CastFromSourceAsPath(Uri documentUri = null)
    {
        if (StorageExtensions.ToUri(CastSource, UriKind.RelativeOrAbsolute) is Uri sourceUri)
        {
            if (sourceUri.IsAbsoluteUri)
            {
                Value = CreateFromUri(sourceUri);
                ClearDelayedCast();
            }
            else if (documentUri != null)
            {
                Uri uri = new Uri(documentUri, sourceUri);
                Value = CreateFromUri(uri);
                ClearDelayedCast();
            }
            else
            {
                throw new Exception("Provided path is relative, but this Grasshopper document is not yet saved to disk.");
            }
        }
        else
        {
            throw new Exception("Can not read from \"" + CastSource + "\"");
        }
    }

    protected abstract TValue CreateFromUri(Uri storageUri);

    public void CastFromSourceAsText()
    {
        Value = CreateFromText(CastSource);
        ClearDelayedCast();
    }

    protected abstract TValue CreateFromText(string text);

    private void ClearDelayedCast()
    {
        AwaitingDelayedCast = false;
        CastSource = string.Empty;
    }

    public override bool CastFrom(object source)
    {
        // An invalid GH_String is passed to the base cast rather than being stored.
        if (source is GH_String stringSource && stringSource.IsValid)
        {
            CastSource = stringSource.Value;
            AwaitingDelayedCast = true;
            return true;
        }

        if (source is string stringValue)
        {
            CastSource = stringValue;
            AwaitingDelayedCast = true;
            return true;
        }

        return base.CastFrom(source);
    }
}
