/*
 * Holds an immutable snapshot of a document's icon width and height, tied to the document by its
 * runtime serial number rather than by reference. The RhinoDoc constructor reads both sizes and
 * uses 0 for each when no icon keys exist. Resize and Reassociate return changed copies.
 * UpdateDocumentStrings looks the document up again, writes back only the values that are missing
 * or different, and raises DocumentStringsUpdated once if anything changed.
 */
using System;

using Grasshopper2.Extensions;
using Rhino;

namespace GrasshopperPlugin.IconTools {
  public struct IconState {
    public IconState(RhinoDoc doc) {
      if (doc == null) throw new ArgumentNullException(nameof(doc));
      Document = doc.RuntimeSerialNumber;
      if (!IconDocument.HasIconData(doc)) {
        Width = 0;
        Height = 0;
      } else {
        Width = IconDocument.IconWidth(doc);
        Height = IconDocument.IconHeight(doc);
      }
    }

    public IconState(uint document, int width, int height) {
      Document = document;
      Width = width;
      Height = height;
    }

    public uint Document { get; }
    public int Width { get; }
    public int Height { get; }

    /// <summary>
    /// Returns false only when the serial number no longer resolves to a document; otherwise true,
    /// whether or not anything was written.
    /// </summary>
    public bool UpdateDocumentStrings() {
      var doc = RhinoDoc.FromRuntimeSerialNumber(Document);
      if (doc == null) return false;

      bool changed = false;

      if (!IconDocument.GetInteger(doc, IconDocument.KeyWidth, out int width) || width != Width) {
        IconDocument.SetInteger(doc, IconDocument.KeyWidth, Width);
        changed = true;
      }

      if (!IconDocument.GetInteger(doc, IconDocument.KeyHeight, out int height) || height != Height) {
        IconDocument.SetInteger(doc, IconDocument.KeyHeight, Height);
        changed = true;
      }

      if (changed) IconDocument.OnDocumentStringsUpdated(doc);

      return true;
    }

    public IconState Resize(int width, int height) => new IconState(Document, width, height);
    public IconState Reassociate(RhinoDoc doc) {
      if (doc == null) throw new ArgumentNullException(nameof(doc));
      return new IconState(doc.RuntimeSerialNumber, Width, Height);
    }
  }
}
