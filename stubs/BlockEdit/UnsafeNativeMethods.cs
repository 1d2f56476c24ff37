// Stand-in for the CAD host core's native entry points that part 009 (BlockEdit) calls through its class
// BlockEdit.UnsafeNativeMethods, which is not in the repository (the core is not here either). It is
// compiled into BlockEdit.csproj. The text-field remapper keeps its id pairs and rewrites the ids in the
// text of the document's text objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace BlockEdit
{
  internal static class UnsafeNativeMethods
  {
    static readonly Dictionary<IntPtr, (uint Doc, Dictionary<Guid, Guid> Pairs)> g_remappers = new Dictionary<IntPtr, (uint, Dictionary<Guid, Guid>)>();
    static long g_next_handle;

    internal static IntPtr CRhTextFieldRemapper_New(uint docSerialNumber)
    {
      var handle = new IntPtr(++g_next_handle);
      g_remappers[handle] = (docSerialNumber, new Dictionary<Guid, Guid>());
      return handle;
    }

    internal static void CRhTextFieldRemapper_AddPair(IntPtr remapper, uint docSerialNumber, Guid oldObjectId, Guid newObjectId)
    {
      if (g_remappers.TryGetValue(remapper, out var r))
        r.Pairs[oldObjectId] = newObjectId;
    }

    /// <summary>Text fields name objects by id: every old id in a text object's text becomes its new id.</summary>
    internal static void CRhTextFieldRemapper_Remap(IntPtr remapper)
    {
      if (!g_remappers.TryGetValue(remapper, out var r) || r.Pairs.Count == 0)
        return;
      var doc = RhinoDoc.FromRuntimeSerialNumber(r.Doc);
      if (doc == null)
        return;
      foreach (var obj in doc.Objects.Where(o => o.Geometry is TextEntity).ToList())
      {
        var text = (TextEntity)obj.Geometry;
        var remapped = r.Pairs.Aggregate(text.PlainText ?? string.Empty, (s, p) => s.Replace(p.Key.ToString(), p.Value.ToString(), StringComparison.OrdinalIgnoreCase));
        if (remapped == text.PlainText)
          continue;
        var dup = (TextEntity)text.Duplicate();
        dup.PlainText = remapped;
        doc.Objects.Replace(obj.Id, dup);
      }
    }

    internal static void CRhTextFieldRemapper_Delete(IntPtr remapper) => g_remappers.Remove(remapper);

    /// <summary>The core finds the object by its native pointer; the stand-in's objects have none, so none is locked.</summary>
    internal static bool BlockEdit_LockObject(IntPtr constPointerToRhinoObject) => false;
  }
}
