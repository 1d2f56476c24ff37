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

    // Arguments read by a Parser from the underlying text; failures point into that text.
    private readonly string _underlying;
    internal Arguments(string underlying, Argument[] arguments)
    {
      _underlying = underlying;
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
          return Reject("The " + syntax[i].Description + " argument is required.", _view?.Tail, out failure, out at);
      }
      return true;
    }

    #region Parser arguments
    /// <summary>
    /// Gets a copy of these arguments with another one inserted at the index.
    /// </summary>
    public Arguments Insert(int index, Argument argument) => new Arguments(_underlying, _arguments.Insert(index, argument));

    /// <summary>
    /// A success with the value, covering all arguments.
    /// </summary>
    public Result<T> Succeed<T>(T value) => Result<T>.Succeed(value, _underlying, SpanStart, SpanAfter);

    /// <summary>
    /// A failure covering all arguments.
    /// </summary>
    public Result<T> Fail<T>(string message) => Result<T>.Fail(message, _underlying, SpanStart, SpanAfter);

    /// <summary>
    /// A failure covering the value of one argument.
    /// </summary>
    public Result<T> FailArgumentValue<T>(Argument argument, string message) =>
      Result<T>.Fail(message, _underlying, argument.Parser.Start, argument.Parser.After);

    /// <summary>
    /// A failure covering the name of one argument (its value when it has no name). The name
    /// stands right before the divider which precedes the value.
    /// </summary>
    public Result<T> FailArgumentName<T>(Argument argument, string message)
    {
      if (!argument.IsNamed)
        return FailArgumentValue<T>(argument, message);

      int divider = argument.Parser.Start - 1;
      return Result<T>.Fail(message, _underlying, divider - argument.Name.Length, divider);
    }

    /// <summary>
    /// A failure at the first named argument.
    /// </summary>
    public Result<T> FailNamedArgument<T>(string message)
    {
      for (int i = 0; i < _arguments.Length; ++i)
        if (_arguments[i].IsNamed)
          return FailArgumentName<T>(_arguments[i], message);
      return Fail<T>(message);
    }

    /// <summary>
    /// A failure for a notation given both named and unnamed arguments.
    /// </summary>
    public Result<T> FailMixedNaming<T>(string notation) =>
      Fail<T>("Named and unnamed arguments may not be mixed in " + notation + ".");

    /// <summary>
    /// Null when the number of arguments is within the limits, otherwise a failure.
    /// </summary>
    public Result<T> FailArgumentCount<T>(int minimum, int maximum, string notation)
    {
      if (_arguments.Length < minimum)
        return Fail<T>(Prose.ToSentenceCase(notation) + " requires at least " + minimum + " arguments.");
      if (_arguments.Length > maximum)
        return Fail<T>(Prose.ToSentenceCase(notation) + " allows no more than " + maximum + " arguments.");
      return null;
    }

    /// <summary>
    /// Null when the arguments bind to the parameters of a notation (see <see cref="TryBind"/>),
    /// otherwise a failure. When names are required, every argument must be named.
    /// </summary>
    public Result<T> FailArgumentSyntax<T>(ArgumentSyntax[] syntax, bool requireNames, out Argument[] bound)
    {
      bound = new Argument[syntax.Length];
      if (requireNames && !AllNamed)
        return Fail<T>("All arguments must be named.");
      if (!TryBind(syntax, out bound, out var failure, out _))
        return Fail<T>(failure);
      return null;
    }

    private int SpanStart => _arguments.Length == 0 ? 0 : _arguments[0].Parser.Start;
    private int SpanAfter => _arguments.Length == 0 ? 0 : _arguments[_arguments.Length - 1].Parser.After;
    #endregion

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
