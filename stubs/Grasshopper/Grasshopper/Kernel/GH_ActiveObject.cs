// Stand-in for the older node editor's SDK: a document object that takes part in solutions: it is
// locked or enabled, hidden or previewed, and keeps the messages it reports while solving.
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
  public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
  {
    private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

    protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }

    public virtual bool Locked { get; set; }
    public virtual bool Hidden { get; set; }

    public GH_RuntimeMessageLevel RuntimeMessageLevel
    {
      get
      {
        lock (m_messages)
          return m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key);
      }
    }

    public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
    {
      lock (m_messages)
        return m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
    }

    /// <summary>
    /// Solutions may report from worker tasks, so messages are added under a lock; a repeated message
    /// is kept once.
    /// </summary>
    public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
    {
      lock (m_messages)
      {
        var message = new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text);
        if (!m_messages.Contains(message))
          m_messages.Add(message);
      }
    }

    public void ClearRuntimeMessages()
    {
      lock (m_messages)
        m_messages.Clear();
    }

    public abstract void ClearData();
    public abstract void CollectData();
    public abstract void ComputeData();

    /// <summary>
    /// Drops the data of the last solution and, when asked, has the document solve again.
    /// </summary>
    public override void ExpireSolution(bool recompute)
    {
      ClearData();
      if (recompute)
        OnPingDocument()?.NewSolution(false);
    }
  }
}
