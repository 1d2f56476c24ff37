/*
 * Bakes geometry into a Rhino document and keeps track of earlier bakes through the bake keys
 * stored on objects. The constructor scans the document once and caches each valid key with its
 * object id. Replace looks for a matching cached key to overwrite in place and otherwise falls
 * back to Add. Clean deletes cached objects of one process whose ids the current bake did not
 * report.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Data;

using Rhino;
using Rhino.DocObjects;

namespace Grasshopper2.Bake
{
  public sealed class RhinoDocBakeAssistant : IBakeAssistant
  {
    /// <summary>
    /// Parallel lists filled only by the constructor: _ids[i] is the object that carried _keys[i].
    /// </summary>
    readonly List<Guid> _ids = new List<Guid>();
    readonly List<BakeKey> _keys = new List<BakeKey>();

    public RhinoDocBakeAssistant(RhinoDoc document)
    {
      Document = document ?? throw new ArgumentNullException(nameof(document));

      foreach (var obj in document.Objects)
      {
        if (BakeKey.HarvestFromObject(obj, out var key) == BakeDataState.Valid)
        {
          _keys.Add(key);
          _ids.Add(obj.Id);
        }
      }
    }

    public RhinoDoc Document { get; }

    /// <summary>
    /// Only GeometryBase items are baked; anything else yields nothing. Because this is an
    /// iterator, nothing is added until the result is enumerated.
    /// </summary>
    IEnumerable<string> IBakeAssistant.Add(BakeKey key, IPear pear, ObjectAttributes attributes)
    {
      if (pear.Item is Rhino.Geometry.GeometryBase geo)
      {
        var id = Document.Objects.Add(geo, attributes);
        if (id == Guid.Empty)
          yield break;
        var obj = Document.Objects.FindId(id);
        if (obj is null)
          yield break;

        // Stamping the key lets a later assistant's constructor harvest this object again.
        key.AssignToObject(obj, true, true);

        yield return id.ToString();
      }
    }

    IEnumerable<string> IBakeAssistant.Replace(BakeKey key, IPear pear, ObjectAttributes attributes)
    {
      if (pear.Item is Rhino.Geometry.GeometryBase geo)
      {
        // Linear search; the first equal key wins.
        for (var i = 0; i < _keys.Count; i++)
        { if (key.Equals(_keys[i]))
          {
            var objref = new Rhino.DocObjects.ObjRef(Document, _ids[i]);
            // A failed replace breaks out to the Add fallback below, so a new object is created
            // instead.
            if (!Document.Objects.Replace(objref, geo, true))
              break;
            var obj = Document.Objects.FindId(_ids[i]);
            key.AssignToObject(obj, true, true);
            yield return _ids[i].ToString();
            yield break;
          }
        }
      }

      // Just add it by default if it isn't a match.
      foreach (var idstr in ((IBakeAssistant)this).Add(key, pear, attributes))
        yield return idstr;
    }

    int IBakeAssistant.Clean(string processName, Guid processGuid, HashSet<string> doNotRemove)
    {
      int count = 0;
      for (var i = 0; i < _keys.Count; i++)
      {
        // Ids are compared as Guid.ToString() strings, the same form that Add and Replace yield.
        if (!doNotRemove.Contains(_ids[i].ToString()))
        {
          if (_keys[i].ProcessGuid == processGuid && _keys[i].ProcessName == processName)
          {
            if (Document.Objects.Delete(_ids[i], true))
              count++;
          }
        }
      }
      return count;
    }
  }
}
