/*
 * Counts how often each template file name is used and reports the most used ones.
 * IncrementCounter adds to an in-memory count, and TopTenTemplates ranks by count, drops files no
 * longer on disk and keeps at most ten.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoSplash
{
  class TemplateFileUsageCounter
  {
    private readonly SerializableDictionaryStringInt m_usage;

    public TemplateFileUsageCounter()
    {
      m_usage = new SerializableDictionaryStringInt();
    }

    public String[] TopTenTemplates
    {
      get 
        {
          // get list of keys and sort
          var items = new List<string>(m_usage.Keys);
          // This sorts by descending count by comparing s2 with s1. The order among equal counts
          // is not defined.
          items.Sort((s1, s2) => m_usage[s2].CompareTo(m_usage[s1]));
          
          // remove any non-existent files
          for (int i = items.Count - 1; i >= 0; --i)
          {
            // Each call checks every counted file on disk, so files deleted after being counted
            // are skipped but keep their counts.
            if (!System.IO.File.Exists(items[i]))
              items.RemoveAt(i);
          }

          // resize the list to top 10
          if (items.Count > 10)
            items.RemoveRange(10, items.Count - 10);

          // return as array
          return items.ToArray();
        }
    }

    public void IncrementCounter(string filename)
    {
      // A null or empty name is ignored and never counted.
      if (string.IsNullOrEmpty(filename))
        return;

      if (m_usage.ContainsKey(filename))
        m_usage[filename]++;
      else
        m_usage.Add(filename, 1);
    }

    public void Load()
    {
    }

    public void Save()
    {
    }
  }
}
