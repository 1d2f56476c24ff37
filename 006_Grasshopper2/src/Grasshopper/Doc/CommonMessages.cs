/*
 * Builds the headline and detail text for common parameter problems, and creates message delegates
 * that change the document when a user picks a fix. The text methods come in Text/Info pairs: the
 * Text one gives a short sentence naming the parameter, and the Info one explains the cause. The
 * delegate factories check their arguments and then bind the Method of a small private action
 * class that holds the target parameters. The index actions set the Indexing modifier on an index
 * IntegerParameter. The list actions insert a Shortest List or Longest List component between the
 * existing sources and the target parameters, with undo records and a solution restart.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Extensions;
using System.Linq;
using Grasshopper.Types;
using Grasshopper.Undo;
using Grasshopper.UI;
using Grasshopper.Components;
using Grasshopper.Framework;
using Grasshopper.Parameters.Standard;
using Grasshopper.Parameters;
using Grasshopper.Undo.Actions;
using Grasshopper.Data;
using Action = Grasshopper.Undo.Action;
using Grasshopper.Types.Shapes;
using Prose;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Holds no state; each call builds new strings or new action objects.
  /// </summary>
  public static class CommonMessages
  {
    #region unattached

    /// <summary>
    /// Maps Kind to a noun for the sentence; any kind other than Input, Output or Child returns a
    /// generic sentence without the name. An input named "Count" gives "The 'Count' input contains
    /// no data."
    /// </summary>
    public static string NoLocalDataText(IParameter parameter)
    {
      string type;

      switch (parameter.Kind)
      {
        case Kind.Input:
          type = "input";
          break;
        case Kind.Output:
          type = "output";
          break;
        case Kind.Child:
          type = "child parameter";
          break;
        default:
          return "This parameter contains no data.";
      }

      string typename = parameter.DisplayName;
      // A blank or whitespace-only name is replaced by an ellipsis so the quotes do not enclose
      // nothing.
      if (string.IsNullOrWhiteSpace(typename)) typename = "…";

      return string.Concat("The '", typename, "' ", type, " contains no data.");
    }

    /// <summary>
    /// The Input branch and the default branch (which includes Child) read ParentObject.Nomen.Name,
    /// so they expect the parameter to have a parent object; the Output and Floating branches do
    /// not touch it.
    /// </summary>
    public static string NoLocalDataInfo(IParameter parameter)
    {
      switch (parameter.Kind)
      {
        case Kind.Input:
          return string.Concat("This is preventing the '", parameter.ParentObject.Nomen.Name, "' component from running.", Environment.NewLine, "Required inputs must contain at least one value. Consider either assigning", Environment.NewLine, "some values internally or connecting this parameter to one or more sources.");

        case Kind.Output:
          return string.Concat("This is not usually a problem, as output parameters may be empty and still valid.", Environment.NewLine, "Grasshopper is not certain why this error was deemed relevant.");

        case Kind.Floating:
          return string.Concat("This means the parameter does not participate in the solution as it has.", Environment.NewLine, "nothing to contribute. Consider either assigning some values internally", Environment.NewLine, "or connecting this parameter to one or more sources.");

        default:
          return string.Concat("This may inhibit the '", parameter.ParentObject.Nomen.Name, "' object from", Environment.NewLine, "computing fresh solution states.");
      }
    }

    public static string NoRemoteDataText(IParameter parameter)
    {
      string typename = parameter.DisplayName;
      if (string.IsNullOrEmpty(typename))
      {
        // An empty name becomes three non-breaking spaces. Only null or empty is checked here,
        // unlike the whitespace test in NoLocalDataText, so a whitespace-only name is used as it
        // stands.
        typename = "\u00A0\u00A0\u00A0";
      }

      // Output and Child parameters fall to the default branch and are called "parameter".
      switch (parameter.Kind)
      {
        case Kind.Input:
          return string.Concat("The '", typename, "' input collected no data.");
        case Kind.Floating:
          return string.Concat("The '", typename, "' object collected no data.");
        default:
          return string.Concat("The '", typename, "' parameter collected no data.");
      }
    }
    public static string NoRemoteDataInfo(IParameter parameter)
    {
      // Names the parent component whatever the parameter's Kind.
      return string.Concat("This is preventing the '", parameter.ParentObject.Nomen.Name, "' component from running.", Environment.NewLine, "Required inputs must contain at least one value.");
    }

    public static string IndexTooLowText(IParameter parameter)
    {
      return string.Concat("The '", parameter.DisplayName, "' index is too low.");
    }
    public static string IndexTooLowInfo(IParameter parameter)
    {
      return string.Concat("The index supplied via the '", parameter.DisplayName, "' input must be equal to or larger than zero.");
    }
    public static string IndexTooHighText(IParameter parameter)
    {
      return string.Concat("The '", parameter.DisplayName, "' index is too high.");
    }
    public static string IndexTooHighInfo(IParameter parameter)
    {
      return string.Concat("The index supplied via the '", parameter.DisplayName, "' input must be less than the size of the list.");
    }

    public static string InvalidDataText(IParameter parameter)
    {
      return string.Concat("The '", parameter.DisplayName, "' input contains invalid data.");
    }
    /// <summary>
    /// How description ends the sentence: null gives a final "."; otherwise it is trimmed, and
    /// non-empty text is appended after a colon and a line break. "  bad radius " yields
    /// "...computation:" followed by "bad radius" on the next line. A whitespace-only description
    /// trims to empty, so nothing follows "computation".
    /// </summary>
    public static string InvalidDataInfo(IParameter parameter, string description = null)
    {
      if (description == null)
        description = ".";
      else
      {
        description = description.Trim();
        if (description.Length > 0) description = string.Concat(":", Environment.NewLine, description);
      }

      return string.Concat("The data supplied via the '", parameter.DisplayName, "' input is", Environment.NewLine, "invalid and cannot be used in a computation", description);
    }

    public static string UnknownTypeText(IParameter parameter)
    {
      return string.Concat("The '", parameter.DisplayName, "' input contains unrecognised data.");
    }
    public static string UnknownTypeInfo(Type type)
    {
      // Formats the type name in the singular, lower case and without an article before it is
      // quoted.
      string typeName = Naming.Format(type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      return string.Concat("Data of type '", typeName, "' has not been registered with Grasshopper,", Environment.NewLine, "and it is therefore not known how to operate on such values.");
    }

    public static string UnknownCurveText(IParameter parameter)
    {
      return string.Concat("The '", parameter.DisplayName, "' input contains an unrecognised curve type.");
    }
    public static string UnknownCurveInfo(Type type)
    {
      string typeName = Naming.Format(type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      return string.Concat("Data of type '", typeName, "' is not a known type of curve,", Environment.NewLine, "and can therefore not be used in curve algorithms.");
    }

    public static string InvalidCurveLocusText(IParameter parameter)
    {
      return string.Concat("The '", parameter.DisplayName, "' input contains an invalid curve locus.");
    }
    public static string InvalidCurveLocusInfo(IParameter parameter, CurveLocus locus)
    {
      // The locus is inserted through string.Format, so its own string conversion decides how it
      // reads.
      return string.Format("The curve locus {0} supplied via the '{1}' input could not be resolved.", locus, parameter.DisplayName);
    }

    #endregion

    #region unattached and attached

    /// <summary>
    /// Returns three delegates in the fixed order clip, wrap, ping. Each factory throws if the
    /// parameter is not an IntegerParameter with IsIndex set.
    /// </summary>
    public static MessageDelegate[] IndexingActions(IParameter parameter)
    {
      return new[]
      {
        ClipIndex(parameter),
        WrapIndex(parameter),
        PingIndex(parameter),
      };
    }

    #endregion

    #region attached

    /// <summary>
    /// Checks the type first and then IsIndex, so the two ArgumentException messages tell which
    /// check failed.
    /// </summary>
    public static MessageDelegate ClipIndex(IParameter parameter)
    {
      if (parameter is IntegerParameter pi)
      {
        if (!pi.IsIndex)
          throw new ArgumentException("The parameter must have IsIndex=true.");

        return new MessageDelegate(new ClipAction(pi).Method);
      }

      throw new ArgumentException("The parameter must be of type IntegerParameter.");
    }
    /// <summary>
    /// Holds the parameter so the delegate can run later; the obj and message arguments passed to
    /// Method are not used.
    /// </summary>
    private sealed class ClipAction
    {
      private readonly IntegerParameter _parameter;

      public ClipAction(IntegerParameter parameter)
      {
        _parameter = parameter;
      }

      [UiName("Index Clipping")]
      [UiInfo("Enable the 'Index Clipping' modifier on the input parameter.")]
      public void Method(IDocumentObject obj, Message message)
      {
        // The undo record is created before Indexing is assigned, so it is built while the
        // property still holds its previous value. It is pushed only when the parameter has a
        // document.
        _parameter.Document?.Undo.Do(new Record
        (
          new VerbNoun("Clip", "Index"),
          new PropertyAction(_parameter, nameof(IntegerParameter.Indexing), Effects.ExpireSolution)
        ));

        _parameter.Indexing = IndexModifier.Clip;
        // The parameter is expired and then a solution is started, so the new modifier takes
        // effect in a fresh computation.
        _parameter.Expire();
        _parameter.Document.Solution.Start();
      }
    }

    /// <summary>
    /// Same checks and pattern as ClipIndex, but binds WrapAction.
    /// </summary>
    public static MessageDelegate WrapIndex(IParameter parameter)
    {
      if (parameter is IntegerParameter pi)
      {
        if (!pi.IsIndex)
          throw new ArgumentException("The parameter must have IsIndex=true.");

        return new MessageDelegate(new WrapAction(pi).Method);
      }

      throw new ArgumentException("The parameter must be of type IntegerParameter.");
    }
    private sealed class WrapAction
    {
      private readonly IntegerParameter _parameter;

      public WrapAction(IntegerParameter parameter)
      {
        _parameter = parameter;
      }

      [UiName("Index Wrapping")]
      [UiInfo("Enable the 'Index Wrapping' modifier on the input parameter.")]
      public void Method(IDocumentObject obj, Message message)
      {
        // As in ClipAction, the undo record is created before Indexing is assigned.
        _parameter.Document?.Undo.Do(new Record
        (
          new VerbNoun("Wrap", "Index"),
          new PropertyAction(_parameter, nameof(IntegerParameter.Indexing), Effects.ExpireSolution)
        ));

        _parameter.Indexing = IndexModifier.Wrap;
        _parameter.Expire();
        _parameter.Document.Solution.Start();
      }
    }

    /// <summary>
    /// Same checks and pattern as ClipIndex, but binds PingAction.
    /// </summary>
    public static MessageDelegate PingIndex(IParameter parameter)
    {
      if (parameter is IntegerParameter pi)
      {
        if (!pi.IsIndex)
          throw new ArgumentException("The parameter must have IsIndex=true.");

        return new MessageDelegate(new PingAction(pi).Method);
      }

      throw new ArgumentException("The parameter must be of type IntegerParameter.");
    }

    private sealed class PingAction
    {
      private readonly IntegerParameter _parameter;

      public PingAction(IntegerParameter parameter)
      {
        _parameter = parameter;
      }

      [UiName("Index Pinging")]
      [UiInfo("Enable the 'Index Pinging' modifier on the input parameter.")]
      public void Method(IDocumentObject obj, Message message)
      {
        // As in ClipAction, the undo record is created before Indexing is assigned.
        _parameter.Document?.Undo.Do(new Record
        (
          new VerbNoun("Ping", "Index"),
          new PropertyAction(_parameter, nameof(IntegerParameter.Indexing), Effects.ExpireSolution)
        ));

        _parameter.Indexing = IndexModifier.Ping;
        _parameter.Expire();
        _parameter.Document.Solution.Start();
      }
    }

    /// <summary>
    /// Puts affectedObject first, because the routing reads the document and the placement from the
    /// first object. With A and extras [B, C] the array becomes [A, B, C]; with no extras it is
    /// [A]. The parameters are copied to an array at this point.
    /// </summary>
    public static MessageDelegate ShortestLists(IEnumerable<IParameter> parameters, IDocumentObject affectedObject, params IDocumentObject[] additionalObjects)
    {
      if (additionalObjects == null || additionalObjects.Length == 0)
      {
        additionalObjects = new[] { affectedObject };
      }
      else
      {
        additionalObjects = additionalObjects.Insert(0, affectedObject);
      }

      return new MessageDelegate(new ShortestListAction(parameters.ToArray(), additionalObjects).Method);
    }

    private sealed class ShortestListAction
    {
      private readonly IParameter[] _parameters;
      private readonly IDocumentObject[] _objects;

      public ShortestListAction(IParameter[] parameters, IDocumentObject[] objects)
      {
        _parameters = parameters;
        _objects = objects;
      }

      [UiName("Shortest List")]
      [UiInfo("Reroute all incoming wires through a 'Shortest List' component.")]
      public void Method(IDocumentObject obj, Message message)
      {
        // The Guid selects the component proxy that is emitted and recorded for undo.
        RouteInputWiresThroughListComponent(_objects, _parameters, new Guid("00000000-aa25-4ca3-8c81-f0005fb79e77")); // Shortest List
      }
    }

    public static MessageDelegate LongestLists(IEnumerable<IParameter> parameters, IDocumentObject affectedObject, params IDocumentObject[] additionalObjects)
    {
      if (additionalObjects == null || additionalObjects.Length == 0)
      {
        additionalObjects = new[] { affectedObject };
      }
      else
      {
        additionalObjects = additionalObjects.Insert(0, affectedObject);
      }

      return new MessageDelegate(new LongestListAction(parameters.ToArray(), additionalObjects).Method);
    }

    private sealed class LongestListAction
    {
      private readonly IParameter[] _parameters;
      private readonly IDocumentObject[] _objects;

      public LongestListAction(IParameter[] parameters, IDocumentObject[] objects)
      {
        _parameters = parameters;
        _objects = objects;
      }

      [UiName("Longest List")]
      [UiInfo("Reroute all incoming wires through a 'Longest List' component.")]
      public void Method(IDocumentObject obj, Message message)
      {
        // Uses the same routing as ShortestListAction, with a different component id.
        RouteInputWiresThroughListComponent(_objects, _parameters, new Guid("00000000-360e-41f5-bf4b-b5331275ebd1")); // Longest List
      }
    }

    /// <summary>
    /// Creates the list component, places it, rewires each parameter through it, shifts the objects
    /// aside, and records all of this as one undo step.
    /// </summary>
    private static void RouteInputWiresThroughListComponent(IDocumentObject[] objects, IParameter[] parameters, Guid componentId)
    {
      var document = objects[0].Document;
      // Without a document nothing is created or changed.
      if (document == null) return;

      // If no proxy has this id, or the emitted object is not a Component, the method does
      // nothing.
      if (ObjectProxies.FindById(componentId)?.Emit(null) is Component component)
      {
        // Adds inputs at the end until there is one per parameter; existing inputs are never
        // removed. With 2 default inputs and 3 parameters, one input is created at index 2.
        while (component.Parameters.InputCount < parameters.Length)
          component.DoCreateParameter(Side.Input, component.Parameters.InputCount);

        // The loop below reads Output(i) for every parameter index, so after this call the
        // component is expected to have one output per input.
        component.VariableParameterMaintenance();

        // The new component is placed at the centre of the first object's bounds.
        var loc = objects[0].Attributes.Bounds.Center.ToPoint();
        var actions = new ActionList();

        // Creation goes into the same action list as the wire changes, so a single undo reverses
        // them all.
        actions.Add(new CreateObjectAction(componentId, component.InstanceId, loc));
        document.Objects.Add(component, loc);

        // For index i, every source feeding parameter i moves to input i of the new component, and
        // output i is then wired into parameter i.
        for (int i = 0; i < parameters.Length; ++i)
        {
          Connections.MigrateAllInputs(parameters[i], component.Parameters.Input(i), actions);
          Connections.Connect(component.Parameters.Output(i), parameters[i], actions);
        }

        // Every object is moved right by the component width plus 40 so the component can sit to
        // their left; a width of 100 moves each pivot 140 units right. A PivotAction is added
        // before each move.
        foreach (var obj in objects)
        {
          actions.Add(new PivotAction(obj));
          var pivot = obj.Attributes.Pivot;
          obj.Attributes.Pivot = pivot.Move(component.Attributes.Bounds.Width + 40.0f, 0.0f);
        }

        // All collected actions go into one "Equalise Inputs" undo record, and then the solution
        // is restarted so the new routing is computed.
        document.Undo.Do(new VerbNoun("Equalise", "Inputs"), actions);
        document.Solution.Start();
      }
    }

    #endregion
  }
}
