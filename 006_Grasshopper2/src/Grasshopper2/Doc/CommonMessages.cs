/*
 * Builds user-facing text for common parameter problems: missing data, out-of-range indices,
 * invalid or unregistered data, and unresolved curves. It also builds MessageDelegate fixes that
 * can be offered alongside those messages. Each index fix wraps an IntegerParameter in a small
 * class whose Method records an undo step, sets the Indexing modifier, expires the parameter and
 * restarts a regular solution. Each list fix emits a component from a fixed identifier and routes
 * the given parameters' incoming wires through it. It then shifts the affected objects to the
 * right, and records the whole edit as one undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Grasshopper2.Parameters;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

#nullable enable

namespace Grasshopper2.Doc
{
  public static class CommonMessages
  {
    /// <summary>
    /// These identifiers are handed to ObjectProxies.TryEmit by
    /// RouteInputWiresThroughListComponent, to create the component inserted by the Longest List
    /// and Shortest List fixes.
    /// </summary>
    static private Guid GuidLongest => new Guid("00000000-360e-41f5-bf4b-b5331275ebd1");
    static private Guid GuidShortest => new Guid("00000000-aa25-4ca3-8c81-f0005fb79e77");

    #region messages

    public static string NoLocalDataText(IParameter parameter)
    {
      // The name falls back in order: DisplayName first, then the weak type assistant's name, then
      // an ellipsis. For example, a blank display name with a null assistant gives "The '…' input
      // contains no data."
      var param = parameter.DisplayName;
      if (string.IsNullOrWhiteSpace(param))
        param = parameter.TypeAssistantWeak?.Name;
      if (string.IsNullOrWhiteSpace(param))
        param = "…";
      // Any Kind other than Input, Output or Child gets a generic sentence that does not use the
      // name.
      switch (parameter.Kind)
      {
        case Kind.Input:
          return $"The '{param}' input contains no data.";
        case Kind.Output:
          return $"The '{param}' output contains no data.";
        case Kind.Child:
          return $"The '{param}' child contains no data.";
        default:
          return $"This parameter contains no data.";
      }
    }

    public static string NoLocalDataInfo(IParameter parameter)
    {
      // The Input branch and the default branch read ParentObject.Nomen.Name. The Output and
      // Floating texts do not touch ParentObject.
      switch (parameter.Kind)
      {
        case Kind.Input:
          return $"This is preventing the '{parameter.ParentObject.Nomen.Name}' component from running.{Environment.NewLine}Required inputs must contain at least one value. Consider either assigning{Environment.NewLine}some values internally or connecting this parameter to one or more sources.";
        case Kind.Output:
          return $"This is not usually a problem, as output parameters may be empty and still valid.{Environment.NewLine}Grasshopper is not certain why this error was deemed relevant.";
        case Kind.Floating:
          return $"This means the parameter does not participate in the solution as it has.{Environment.NewLine}nothing to contribute. Consider either assigning some values internally{Environment.NewLine}or connecting this parameter to one or more sources.";
        default:
          return $"This may inhibit the '{parameter.ParentObject.Nomen.Name}' object from{Environment.NewLine}computing fresh solution states.";
      }
    }

    /// <summary>
    /// This uses the same three-step name fallback as NoLocalDataText. The Floating case ignores
    /// the resolved name.
    /// </summary>
    public static string NoRemoteDataText(IParameter parameter)
    {
      var param = parameter.DisplayName;
      if (string.IsNullOrWhiteSpace(param))
        param = parameter.TypeAssistantWeak?.Name;
      if (string.IsNullOrWhiteSpace(param))
        param = "…";
      switch (parameter.Kind)
      {
        case Kind.Floating:
          return $"This parameter was given no data by its sources.";
        case Kind.Input:
          return $"The '{param}' input was given no data by its sources.";
        case Kind.Child:
          return $"The '{param}' parameter was given no data by its sources.";
        default:
          return $"The '{param}' paramerer was given no data by its sources.";
      }
    }

    public static string NoRemoteDataInfo(IParameter parameter)
    {
      // The parent is always called a component, whatever the parameter's Kind.
      return $"This is preventing the '{parameter.ParentObject.Nomen.Name}' component from running.{Environment.NewLine}Required inputs must contain at least one value.";
    }

    public static string IndexTooLowText(IParameter parameter)
    {
      return $"The '{parameter.DisplayName}' index is too low.";
    }

    public static string IndexTooLowInfo(IParameter parameter)
    {
      return $"The index supplied via the '{parameter.DisplayName}' input must be equal to or larger than zero.";
    }

    public static string IndexTooHighText(IParameter parameter)
    {
      return $"The '{parameter.DisplayName}' index is too high.";
    }

    public static string IndexTooHighInfo(IParameter parameter)
    {
      return $"The index supplied via the '{parameter.DisplayName}' input must be less than the size of the list.";
    }

    public static string InvalidDataText(IParameter parameter)
    {
      return $"The '{parameter.DisplayName}' input contains invalid data.";
    }

    public static string InvalidDataInfo(IParameter parameter, string? description = null)
    {
      // With a null description the sentence ends in a period. A non-null description is trimmed
      // first, so "  bad  " becomes ":" plus a newline plus "bad". An all-whitespace description
      // trims to empty and adds nothing.
      if (description is null)
        description = ".";
      else
      {
        description = description.Trim();
        if (description.Length > 0)
          description = ":" + Environment.NewLine + description;
      }
      return $"The data supplied via the '{parameter.DisplayName}' input is{(Environment.NewLine)}invalid and cannot be used in a computation" + description;
    }

    public static string UnknownTypeText(IParameter parameter)
    {
      return $"The '{parameter.DisplayName}' input contains unrecognised data.";
    }

    public static string UnknownTypeInfo(Type type)
    {
      // The type name is formatted in singular, without an article, and in lower case, so it reads
      // naturally inside the sentence.
      return $"Data of type '{Types.Naming.Format(type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}' has not been registered with Grasshopper,{Environment.NewLine}and it is therefore not known how to operate on such values.";
    }

    public static string UnknownCurveText(IParameter parameter)
    {
      return $"The '{parameter.DisplayName}' input contains an unrecognised curve type.";
    }

    public static string UnknownCurveInfo(Type type)
    {
      return $"Data of type '{Types.Naming.Format(type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}' is not a known type of curve,{Environment.NewLine}and can therefore not be used in curve algorithms.";
    }

    public static string InvalidCurveLocusText(IParameter parameter)
    {
      return $"The '{parameter.DisplayName}' input contains an invalid curve locus.";
    }

    public static string InvalidCurveLocusInfo(IParameter parameter, CurveLocus locus)
    {
      return $"The curve locus {locus} supplied via the '{parameter.DisplayName}' input could not be resolved.";
    }

    #endregion messages

    #region actions

    /// <summary>
    /// This returns the three index fixes in the order clip, wrap, ping. Building any one of them
    /// throws unless the parameter is an IntegerParameter with IsIndex set.
    /// </summary>
    public static MessageDelegate[] IndexingActions(IParameter parameter)
    {
      return [
        ClipIndex(parameter),
        WrapIndex(parameter),
        PingIndex(parameter)
      ];
    }

    public static MessageDelegate ClipIndex(IParameter parameter)
    {
      // Validation happens when the delegate is created, not when the user invokes it. A wrong
      // parameter therefore fails at message-building time.
      if (parameter is IntegerParameter ip)
      {
        if (!ip.IsIndex)
          throw new ArgumentException("The parameter must have IsIndex=true.");
        return new ClipAction(ip).Method;
      }
      throw new ArgumentException("The parameter must be of type IntegerParameter.");
    }

    public static MessageDelegate WrapIndex(IParameter parameter)
    {
      if (parameter is IntegerParameter ip)
      {
        if (!ip.IsIndex)
          throw new ArgumentException("The parameter must be an indexing parameter with IsIndex set to true.");
        return new WrapAction(ip).Method;
      }
      throw new ArgumentException("The parameter must be of type IntegerParameter.");
    }

    public static MessageDelegate PingIndex(IParameter parameter)
    {
      if (parameter is IntegerParameter ip)
      {
        if (!ip.IsIndex)
          throw new ArgumentException("The parameter must have IsIndex=true.");
        return new PingAction(ip).Method;
      }
      throw new ArgumentException("The parameter must be of type IntegerParameter.");
    }

    /// <summary>
    /// The primary constructor captures the parameter. The returned delegate is bound to this
    /// instance's Method, so the instance lives as long as that delegate.
    /// </summary>
    sealed private class ClipAction(IntegerParameter parameter)
    {
      private readonly IntegerParameter _parameter = parameter;

      [UiName("Index Clipping"), UiInfo("Enable the 'Index Clipping' modifier on the input parameter.")]
      public void Method(IDocumentObject obj, Message message)
      {
        // The undo record is created before Indexing is assigned, so it is built while the
        // property still holds its previous value.
        _parameter.Document?.Undo.Do(new Record(("Clip", "Index"),
          new PropertyAction(_parameter, nameof(_parameter.Indexing), Effects.ExpireSolution, true)));
        _parameter.Indexing = IndexModifier.Clip;
        // The parameter is expired and a regular solution is started, so the new modifier is
        // applied on the next run.
        _parameter.Expire();
        _parameter.Document.Solution.Start(SolutionMode.Regular);
      }
    }

    sealed private class WrapAction(IntegerParameter parameter)
    {
      private readonly IntegerParameter _parameter = parameter;

      [UiName("Index Wrapping"), UiInfo("Enable the 'Index Wrapping' modifier on the input parameter.")]
      public void Method(IDocumentObject obj, Message message)
      {
        _parameter.Document?.Undo.Do(new Record(("Wrap", "Index"),
          new PropertyAction(_parameter, nameof(_parameter.Indexing), Effects.ExpireSolution, true)));
        // This follows the same sequence as ClipAction and differs only in the undo label and the
        // modifier.
        _parameter.Indexing = IndexModifier.Wrap;
        _parameter.Expire();
        _parameter.Document.Solution.Start(SolutionMode.Regular);
      }
    }

    sealed private class PingAction(IntegerParameter parameter)
    {
      private readonly IntegerParameter _parameter = parameter;

      [UiName("Index Pinging"), UiInfo("Enable the 'Index Pinging' modifier on the input parameter.")]
      public void Method(IDocumentObject obj, Message message)
      {
        _parameter.Document?.Undo.Do(new Record(("Ping", "Index"),
          new PropertyAction(_parameter, nameof(_parameter.Indexing), Effects.ExpireSolution, true)));
        // This follows the same sequence again, with the Ping modifier.
        _parameter.Indexing = IndexModifier.Ping;
        _parameter.Expire();
        _parameter.Document.Solution.Start(SolutionMode.Regular);
      }
    }

    /// <summary>
    /// affectedObject always goes first because the routing step takes the document and the
    /// insertion point from objects[0]. For example, A with additional B and C gives [A, B, C], and
    /// A alone gives [A].
    /// </summary>
    public static MessageDelegate ShortestLists(IEnumerable<IParameter> parameters, IDocumentObject affectedObject, params IDocumentObject[] additionalObjects)
    {
      if (additionalObjects is null || additionalObjects.Length == 0)
        additionalObjects = [affectedObject];
      else
        additionalObjects = additionalObjects.Insert(0, affectedObject);
      // The parameter sequence is turned into an array once, here, so it is evaluated when the
      // delegate is built rather than each time it runs.
      return new ShortestListAction(parameters.ToArray(), additionalObjects).Method;
    }

    sealed private class ShortestListAction(IParameter[] parameters, IDocumentObject[] objects)
    {
      private readonly IParameter[] _parameters = parameters;
      private readonly IDocumentObject[] _objects = objects;

      [UiName("Shortest List"), UiInfo("Reroute all incoming wires through a 'Shortest List' component.")]
      public void Method(IDocumentObject obj, Message message)
      {
        RouteInputWiresThroughListComponent(_objects, _parameters, GuidShortest);
      }
    }

    /// <summary>
    /// This mirrors ShortestLists but inserts the component identified by GuidLongest.
    /// </summary>
    public static MessageDelegate LongestLists(IEnumerable<IParameter> parameters, IDocumentObject affectedObject, params IDocumentObject[] additionalObjects)
    {
      if (additionalObjects is null || additionalObjects.Length == 0)
        additionalObjects = [affectedObject];
      else
        additionalObjects = additionalObjects.Insert(0, affectedObject);
      return new LongestListAction(parameters.ToArray(), additionalObjects).Method;
    }

    sealed private class LongestListAction(IParameter[] parameters, IDocumentObject[] objects)
    {
      private readonly IParameter[] _parameters = parameters;
      private readonly IDocumentObject[] _objects = objects;

      [UiName("Longest List"), UiInfo("Reroute all incoming wires through a 'Longest List' component.")]
      public void Method(IDocumentObject obj, Message message)
      {
        RouteInputWiresThroughListComponent(_objects, _parameters, GuidLongest);
      }
    }

    /// <summary>
    /// The objects must be non-empty, because objects[0] supplies both the document and the
    /// placement point.
    /// </summary>
    static void RouteInputWiresThroughListComponent(IDocumentObject[] objects, IParameter[] parameters, Guid componentId)
    {
      var document = objects[0].Document;
      // If the first object has no document, nothing is created, connected or recorded.
      if (document is null) return;

      // If emitting the component fails, or the result is not a Component, the method returns with
      // the document untouched.
      if (ObjectProxies.TryEmit<Component>(componentId) is not Component listComponent)
        return;

      // Inputs are appended at the end until there is at least one per parameter. For example, a
      // component with two inputs and three parameters gets one new input at index 2.
      // Variable-parameter maintenance then runs on the grown component.
      while (listComponent.Parameters.InputCount < parameters.Length)
        listComponent.DoCreateParameter(Side.Input, listComponent.Parameters.InputCount, null);
      listComponent.VariableParameterMaintenance();

      // The new component is placed at the centre of the first object's bounds, converted to a
      // point.
      var pivot = objects[0].Attributes.Bounds.Center.ToPoint();
      var actions = new ActionList();

      // The creation action is recorded with the same identifier and pivot that are used for the
      // actual add, so undo can reverse that exact insertion.
      actions.Add(new CreateObjectAction(componentId, listComponent.InstanceId, pivot));
      document.Objects.Add(listComponent, pivot);

      // Parameter i pairs with list input i and output i. Its existing sources migrate onto input
      // i, and output i then becomes its source.
      for (int i = 0; i < parameters.Length; ++i)
      {
        Connections.MigrateAllInputs(parameters[i], listComponent.Parameters.Input(i), actions);
        Connections.Connect(listComponent.Parameters.Output(i), parameters[i], actions);
      }

      // Each object's old pivot is recorded before it moves. Each object then shifts right by the
      // new component's width plus 40; a width of 120 gives a shift of 160 units in X.
      foreach (var obj in objects)
      {
        actions.Add(new PivotAction(obj));
        var p = obj.Attributes.Pivot;
        obj.Attributes.Pivot = p.Move(listComponent.Attributes.Bounds.Width + 40, 0);
      }

      // All creation, rewiring and move actions are committed as one "Equalise Inputs" undo step
      // before the solution restarts.
      document.Undo.Do(new VerbNoun("Equalise", "Inputs"), actions);
      document.Solution.Start(SolutionMode.Regular);
    }
    #endregion actions
  }
}
