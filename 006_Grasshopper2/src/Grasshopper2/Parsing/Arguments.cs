#if APP

using System;
using System.Collections.Generic;
using System.Collections;
using Grasshopper2.Extensions;

namespace Grasshopper2.Parsing
{
  public sealed class Arguments : IEnumerable<Argument>
  {
    public static Arguments Create(Fragments interior)
    {
      if (interior is null)
        throw new ArgumentNullException(nameof(interior));

      var view = interior.Reduced;
      var list = new List<Argument>();

      if (view.Body.Length != 0)
      {
        var pieces = Separate(view);
        foreach (var p in pieces)
          list.Add(Read(p));
      }

      return new Arguments(view, list.ToArray());
    }

    // Splits a (reduced) block of interior fragments into argument segments - at comma symbols when
    // the user has punctuated the argument list, otherwise at whitespace or comment gaps. Segments
    // that are broken up by open/close brackets are not split at gaps, to protect numeric vectors
    // etc. which are wrapped in a pair of brackets.
    private static Fragments[] Separate(Fragments view)
    {
      bool commas = view.Find(f => f is SymbolFragment s && s.Symbol is ',').Length > 0;
      if (commas)
        return view.Split(',');

      var fragments = view.Body;
      var pieces = new List<Fragments>();
      int nest = 0;
      int left = 0;
      for (int right = 1; right <= fragments.Length; ++right)
      {
        if (right < fragments.Length)
        {
          if (fragments[right - 1].Kind == FragmentKind.BracketOpen)
            nest++;
          if (fragments[right].Kind == FragmentKind.BracketClose)
            nest--;
          if (nest > 0 || fragments[right].IsAdjacentTo(fragments[right - 1]) 
            || IsDivider(fragments[right]) || IsDivider(fragments[right - 1]))
            continue;
        }

        pieces.Add(view.Segment(fragments[left], fragments[right - 1]));
        left = right;
      }

      return pieces.ToArray();
    }

    private static bool IsDivider(Fragment fragment) => fragment is SymbolFragment s && s.Symbol is ':';

    private static Argument Read(Fragments piece)
    {
      var fragments = piece.Body;
      if (fragments.Length > 2
        && fragments[0] is WordFragment w
        && fragments[1] is SymbolFragment s
        && s.Symbol == ':')
      {
        return new Argument(w.Text, w, piece.After(fragments[1]));
      }
      return new Argument(null, fragments.Length > 0 ? fragments[0] : piece.Head, piece);
    }

    private readonly Fragments _view;
    private readonly Argument[] _arguments;
    private Arguments(Fragments view, Argument[] arguments)
    {
      _view = view;
      _arguments = arguments;
    }
    public int Count => _arguments.Length;
    public Argument this[int index] => _arguments[index];
    public bool AllNamed
    {
      get
      {
        for (int i = 0; i < _arguments.Length; ++i) 
          if (!_arguments[i].IsNamed)
            return false;
        return _arguments.Length > 0;
      }
    }

    public bool AllPositional
    {
      get
      {
        for (int i = 0; i < _arguments.Length; ++i)
          if (_arguments[i].IsNamed)
            return false;
        return true;
      }
    }

    // Creates a failing reason, and a failure location.
    private static bool Reject(string message, Fragment @where, out string failure, out Fragment at)
    {
      failure = message;
      at = @where;
      return false;
    }

    // Returns the index of the parameter with a given name, or -1 if none.
    private static int IndexOf(ArgumentSyntax[] syntax, string name)
    {
      for (int i = 0; i < syntax.Length; ++i) 
        if (syntax[i].Matches(name))
          return i;
      return -1;
    }

    /// <summary>
    /// Attempts to pair the arguments with the parameters of a notation. The arguments may be
    /// positional, named, or a mixture - positional arguments fill the parameters in order first,
    /// and named arguments are then matched to parameters by name.
    /// </summary>
    /// <param name="syntax">Parameters of the notation.</param>
    /// <param name="bound">Bound array, with each argument located at the same index as its corresponding parameter.</param>
    /// <param name="failure">If parameter assignment fails, this string describes why.</param>
    /// <param name="at">If parameter assignment fails, this fragment marks where it failed.</param>
    /// <returns>True when all arguments could be bound to parameters; otherwise false.</returns>
    public bool TryBind(ArgumentSyntax[] syntax, out Argument[] bound, out string failure, out Fragment at)
    {
      if (syntax is null)
        throw new ArgumentNullException(nameof(syntax));

      bound = new Argument[syntax.Length];
      failure = null;
      at = null;
      bool seenNamed = false;
      int position = 0;

      for (int n = 0; n < _arguments.Length; ++n)
      {
        var argument = _arguments[n];

        if (argument.IsEmpty)
          return Reject("Argument " + (n + 1) + " is empty.", argument.At, out failure, out at);

        if (argument.IsNamed)
        {
          seenNamed = true;
          int index = IndexOf(syntax, argument.Name);
          if (index < 0)
            return Reject("'" + argument.Name + "' is not an argument of this notation.", argument.At, out failure, out at);
          if (bound[index] is not null)
            return Reject("'" + argument.Name + "' is given more than once.", argument.At, out failure, out at);
          bound[index] = argument;
        }
        else
        {
          // Positional arguments must precede any named one.
          if (seenNamed)
            return Reject("A positional argument may not follow a named one.", argument.At, out failure, out at);
          if (position >= syntax.Length)
            return Reject("This notation takes no more than " + syntax.Length + " arguments.", argument.At, out failure, out at);

          bound[position] = argument;
          position++;
        }
      }

      for (int i = 0; i < syntax.Length; ++i)
      {
        if (syntax[i].MustExist 
          && bound[i] is null)
          return Reject("The " + syntax[i].Description + " argument is required.", _view.Tail, out failure, out at);
      }
      return true;
    }

    public IEnumerator<Argument> GetEnumerator()
    {
      for (int i = 0; i < _arguments.Length; ++i)
        yield return _arguments[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString()
    {
      var strings = new string[_arguments.Length];
      for (int i = 0; i < strings.Length; ++i)
        strings[i] = _arguments[i].ToString();
      return String.Join(", ", strings);
    }
  }
}

#endif
