/*
 * Evaluates a typed expression against a variable number of named inputs and writes one result per
 * iteration. The code text is compiled lazily under a lock. A change discards the compiled form,
 * so a compile that finishes after a newer edit is not kept. Before a batch of iterations, the
 * compiled expression, variable names, name complaints and globals are captured once in a Plan,
 * which each parallel iteration reads. Array results are then expanded into branches of their own.
 * ExpressionComponentAttributes provides the on-canvas editing box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;

using Eto.Drawing;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;

using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.Undo;

using GrasshopperIO;

namespace MathsComponents.Scripting
{

  [IoId("00000000-3b71-4c0e-9d52-1e6a4f8d7c21")]
  [Author("ObleDor")]
  public sealed class ExpressionComponent : Component
  {

    /// <summary>
    /// Starts as "x + y", matching the first two default variable symbols.
    /// </summary>
    private volatile string _code = "x + y";
    private volatile string _failure;

    // The compiled form of the current code and its compile message.
    private Expression _expression;
    /// <summary>
    /// True once _expression and _failure reflect the current _code, including the blank-code case
    /// where both are null.
    /// </summary>
    private bool _compiled;
    /// <summary>
    /// Guards _code, _expression, _failure and _compiled together so they always describe the same
    /// code text.
    /// </summary>
    private readonly object _codeLock = new object();

    // The names and the analysis of the current inputs, refreshed at the root of each invocation so that parallel iterations read
    // rather than recompute it.
    private sealed class Plan
    {

      public readonly Expression Expression;
      /// <summary>
      /// Set when the code is blank, which gives a warning rather than a compile error.
      /// </summary>
      public readonly bool Empty;
      public readonly string Failure;
      /// <summary>
      /// Indexed by input position; an entry stays null when that input's name is blank or not a
      /// valid variable name.
      /// </summary>
      public readonly string[] Names;
      public readonly string[] Complaints;
      public readonly Resolver Globals;

      public Plan(Expression expression, bool empty, string failure, string[] names, string[] complaints, Resolver globals)
      { Expression = expression; Empty = empty; Failure = failure; Names = names; Complaints = complaints; Globals = globals; }

    }

    /// <summary>
    /// Non-null only while a batch of iterations runs; iterations that see null produce nothing.
    /// </summary>
    private Plan _plan;

    private int _width = DefaultBoxWidth;

    /// <summary>
    /// Order in which default variable names are handed out to new inputs.
    /// </summary>
    private const string VariableSymbols = "xyzuvwabcdefghijklmnopqrst";

    internal const int DefaultBoxWidth = 160;
    internal const int MinimumBoxWidth = 40;
    internal const int MaximumBoxWidth = 2000;

    public ExpressionComponent()
      : base(new Nomen("Edit Expression", "Directly edit an expression which operates on the component inputs.", "Maths", "Script", 0, Rank.Normal))
    { }
    public ExpressionComponent(IReader reader) : base(reader)
    {
      if (reader.HasItem("Code")) _code = reader.String("Code");

      // Width is persisted through CustomValues rather than Store, so it is restored here
      // separately from the code.
      _width = CustomValues.Get("BoxWidth", DefaultBoxWidth);
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("Code", Code);
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // Both default inputs start with 0.0, so the default "x + y" evaluates to 0 straight away.
      inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MayBeNull).Set(0.0);
      inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MayBeNull).Set(0.0);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Result", "R", "Result of the expression.", Access.Item);
    }
    protected override IAttributes CreateAttributes() => new ExpressionComponentAttributes(this);
    public string Code
    {
      get => _code;
      set
      {
        // A null assignment is treated as blank code, which then reports as an empty expression.
        value ??= string.Empty;

        lock (_codeLock)
        {
          // Invalidate before the solution expires, so that no thread which wins the following compile adopts an expression parsed
          // from the superseded code.
          if (string.Equals(_code, value, StringComparison.Ordinal)) return;

          _code = value;
          _expression = null;
          _failure = null;
          _compiled = false;
        }

        // Expiry happens outside the lock, and only when the text really changed.
        Document?.Solution.DelayedExpire(this);
      }
    }

    /// <summary>
    /// The compiled form of <see cref="Code"/>, or null if the code does not parse.
    /// </summary>
    public Expression Expression
    {
      get
      {
        string code;

        lock (_codeLock)
        {
          // Fast path: the current code has already been compiled, whether or not it succeeded.
          if (_compiled) return _expression;
          code = _code;
        }

        // Blank code is cached as compiled-to-null with no failure message, which Plan later
        // reports as empty.
        if (string.IsNullOrWhiteSpace(code))
        {
          lock (_codeLock)
          {
            if (string.Equals(_code, code, StringComparison.Ordinal))
            {
              _expression = null; _failure = null; _compiled = true;
            }
          }

          return null;
        }

        // The compile runs outside the lock, so several threads may compile the same text at once;
        // whichever finishes stores an equal result.
        var expression = Expression.TryCreate(code, out string failure);

        lock (_codeLock)
        {
          // Adopt the result only if the code has not been replaced during the compile.
          if (string.Equals(_code, code, StringComparison.Ordinal))
          {
            _expression = expression; _failure = failure; _compiled = true;
          }
        }

        // Even when a newer edit caused the result not to be cached, this caller still gets the
        // expression for the code it read.
        return expression;
      }
    }

    /// <summary>
    /// The reason why <see cref="Expression"/> is null, or null once <see cref="Code"/> has been compiled successfully.
    /// </summary>
    public string CompileMessage => _failure;
    public int BoxWidth
    {
      get => _width;
      set
      {
        // Clamped to 40..2000, so 3000 becomes 2000 and 10 becomes 40; an unchanged width does no
        // layout work.
        value = Math.Max(MinimumBoxWidth, Math.Min(MaximumBoxWidth, value));
        if (value == _width) return;

        _width = value;
        CustomValues.Set("BoxWidth", value);
        Attributes?.InvalidateLayout();
        OnLayoutChanged();
      }
    }

    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;
    /// <summary>
    /// At least one input always remains.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index) => side == Side.Input && Parameters.InputCount > 1;
    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      if (side != Side.Input) return;

      var generic = new GenericParameter(string.Empty, string.Empty, string.Empty, Access.Item);
      // New inputs default to 0.0, the same as the initial two.
      generic.Set(Garden.Pear(0.0));
      Parameters.AddInput(generic, index, undo);
    }

    public override void VariableParameterMaintenance()
    {
      for (int i = 0; i < Parameters.InputCount; i++)
      {
        var variable = Parameters.Input(i);
        // Descriptive names follow position, for example the third input becomes "Third Variable".
        string ordinal = (i + 1).ToEnglishOrdinal();
        variable.ModifyNameAndInfo($"{ordinal} Variable", $"{ordinal} expression variable.");
        variable.Requirement = Requirement.MustExist;
        // Only inputs without a user name get a new unique one built from VariableSymbols, so
        // renamed inputs keep their names.
        if (string.IsNullOrEmpty(variable.UserName)) variable.UserName = Parameters.CreateUniqueInputName("{0}", VariableSymbols);
      }
    }

    protected override void Process(IDataAccess[] iterations, CancellationToken token)
    {
      // With no iterations there is nothing to plan.
      if (iterations.Length == 0) { base.Process(iterations, token); return; }

      // Work out the names and the analysis of the inputs once, before the iterations are processed.
      var plan = BuildPlan(iterations[0]);
      // The plan is published before the base class runs the iterations, which read _plan instead
      // of recompiling or rescanning names.
      _plan = plan;

      // Only the plan set here is cleared, so a plan that a later invocation already swapped in is
      // left in place.
      try { base.Process(iterations, token); }
      finally { Interlocked.CompareExchange(ref _plan, null, plan); }
    }

    private Plan BuildPlan(IDataAccess access)
    {
      bool empty = string.IsNullOrWhiteSpace(Code);
      var expression = empty ? null : Expression;

      // A failed compile without a stored message still gets a generic error text.
      string failure = expression is null && !empty
        ? CompileMessage ?? "The expression could not be compiled." : null;

      int count = access.CountIn;
      var names = new string[count];
      List<string> complaints = null;

      for (int i = 0; i < count; i++)
      {
        string name = Parameters.Input(i).UserName;
        // Blank names are skipped silently; invalid ones are collected as warnings and also left
        // null in names.
        if (string.IsNullOrWhiteSpace(name)) continue;

        if (!Prose.IsVariableName(name, out string problem))
        {
          complaints = complaints ?? new List<string>();
          complaints.Add($"The '{name}' input cannot be used as a variable. {problem}");
          continue;
        }

        names[i] = name;
      }

      // The globals in scope at this solution depth are resolved once, rather than once per iteration.
      var globals = Document?.Globals.CreateResolver(this, access.Solution, access.Callstack.Pop()) ?? Resolver.Empty;

      // A null complaints array means every non-blank name was valid.
      return new Plan(expression, empty, failure, names, complaints?.ToArray(), globals);
    }
    protected override void Process(IDataAccess access)
    {
      // Reading _plan once keeps this iteration on one consistent plan even if the field is
      // replaced meanwhile.
      var plan = _plan;
      if (plan is null) return;

      if (plan.Expression is null)
      {
        if (plan.Empty) access.AddWarning("Empty Expression", "Type an expression into the component to compute a result.");
        else access.AddError("Invalid Expression", plan.Failure);
        return;
      }

      // Name complaints are warnings, so the expression is still evaluated with the valid names.
      if (plan.Complaints is not null) for (int i = 0; i < plan.Complaints.Length; i++) access.AddWarning("Invalid Variable Name", plan.Complaints[i]);

      var names = plan.Names;
      var values = new object[names.Length];

      for (int i = 0; i < names.Length; i++)
      {
        if (names[i] is null) continue; // Blank or invalid names are never looked up.

        // Item inputs give a single value, and any other access gives the twig's items as an
        // array.
        if (access.AccessIn(i) == Access.Item)
        {
          if (access.GetIPear(i, out var pear)) values[i] = pear.Item;
        }
        else
        {
          if (access.GetITwig(i, out var twig)) values[i] = twig.Items.ToArray();
        }
      }

      object result;

      try
      {
        // Input names are appended after the globals resolver, and evaluation errors become a
        // component error instead of failing the solution.
        result = plan.Expression.Evaluate(plan.Globals.Append(Lookup));
      }
      catch (Exception e)
      {
        access.AddError("Evaluation Failure", e.Message);
        return;
      }

      access.SetItem(0, result);

      // Resolves an input by name.
      bool Lookup(string wanted, int path, int item, out object value)
      {
        // Matching is ordinal and the first match wins, so two inputs both named "x" resolve to
        // the lower-indexed one; path and item are not used.
        for (int i = 0; i < names.Length; i++)
        {
          if (string.Equals(names[i], wanted, StringComparison.Ordinal)) { value = values[i]; return true; }
        }

        value = null;
        return false;
      }
    }

    protected override ITree PostProcessTree(ITree tree, int index, Solution solution)
    {
      // Only trees which hold array results need to be expanded.
      bool collection = false;
      // Trees without any array item are returned unchanged.
      foreach (object item in tree.NonNullItems) if (item is Array) { collection = true; break; }
      if (!collection) return tree;

      // Each array result held as a single item is replaced by a twig of its own items.
      tree = tree.Graft();
      // After grafting, each item sits on its own path, so one array result occupies a twig of
      // exactly one item.
      var twigs = new ITwig[tree.PathCount];

      for (int p = 0; p < tree.PathCount; p++)
      {
        ITwig twig = tree.Twigs[p];

        // A result of [1, 2, 3] becomes a three-item twig on that path, while non-array twigs pass
        // through unchanged.
        if (twig.ItemCount == 1 && twig.ItemAt(0) is Array array) twig = Garden.ITwigFromList(array);

        twigs[p] = twig;
      }

      return Garden.ITreeFromITwigs(tree.Paths, twigs);
    }
  }
}
