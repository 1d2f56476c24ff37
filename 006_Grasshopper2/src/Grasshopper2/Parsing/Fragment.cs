#if APP

using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.Parsing
{
  public abstract class Fragment
  {
    internal Fragment(int start, int length)
    {
      Start = start;
      Length = length;
    }

    public abstract FragmentKind Kind { get; }
    internal abstract Fragment Clone();
    public bool IsAny(params FragmentKind[] filter)
    {
      for (int i = 0; i < filter.Length; ++i)
        if ((Kind & filter[i]) != 0)
          return true;
      return false;
    }

    public bool IsAll(params FragmentKind[] filter)
    {
      for (int i = 0; i < filter.Length; ++i)
        if ((Kind & filter[i]) == 0)
          return false;
      return true;
    }

    internal Fragments _owner;
    internal int _index;

    public int Start { get; }
    public int Length { get; }
    public int After => Start + Length;
    public string Text => Length > 0 ? _owner.Source.Substring(Start, Length) : String.Empty;

    public string Defect { get; internal set; }

    public Fragment Prev => _owner[Math.Max(0, _index - 1)];
    public Fragment Next => _owner[Math.Min(_owner.Count - 1, _index + 1)];

    public Fragment PrevMeaningful
    {
      get
      {
        var prev = Prev;
        while (IsSkippable(prev))
        {
          Fragment temp = prev.Prev;
          if (temp == prev)
            break;
          prev = temp;
        }
        return prev;
      }
    }
    
    public Fragment NextMeaningful
    {
      get
      {
        var next = Next;
        while (IsSkippable(next))
        {
          Fragment temp = next.Next;
          if (temp == next)
            break;
          next = temp;
        }
        return next;
      }
    }

    // Two fragments are adjacent when they touch - one ends exactly where the other begins.
    //
    // Terminal fragments are never adjacent to anything.
    public bool IsAdjacentTo(Fragment other)
    {
      if (other is null 
        || IsAny(FragmentKind.Terminal) || other.IsAny(FragmentKind.Terminal))
        return false; 

      if (After == other.Start || other.After == Start)
        return true;
      return false;
    }

    private static bool IsSkippable(Fragment fragment)
    {
      if (fragment.Kind is FragmentKind.Whitespace)
        return true;

      return fragment is CommentFragment c && !c.ContainsLineBreak;
    }

    internal void Attach(Fragments owner, int index)
    {
      _owner = owner;
      _index = index;
    }

    public override string ToString()
    {
      return String.Format("{0} [{1}, {2}) '{3}'", Kind, Start, After, Text);
    }
  }
}

#endif
