/*
 * Maps each metadata name to a summary entry and folds one object's metadata into it, name by
 * name. A new name gets a fresh entry from SummaryEntry.Create. For a known name, the dictionary
 * stores whatever Absorb returns, since an entry may replace itself with a wider type.
 * Cancellation is checked before each name, so a cancelled call can leave only some names
 * absorbed.
 */
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Grasshopper2.Data.Meta.Summary {
  public class MetaDataSummary : Dictionary<MetaName, ISummaryEntry> {

    public void Absorb(Guid objectId, MetaData meta, CancellationToken token) {

      if (meta.IsNullOrEmpty()) {
        return;
      }

      meta.GetNamesAndValues(out MetaName[] names, out MetaValue[] values);
      for (int i = 0; i < names.Length; i++) {

        if (token.IsCancellationRequested) {
          break;
        }

        MetaName name = names[i];
        MetaValue value = values[i];
        if (this.TryGetValue(name, out var entry)) {
          var r = entry.Absorb(objectId, value);
          if (!ReferenceEquals(r, entry)) {
            _ = this.Remove(name);
            this.Add(name, r);
          }
        }
        else {
          entry = SummaryEntry.Create(objectId, name, value);
          this.Add(name, entry);
        }
      }
    }

  }
}
