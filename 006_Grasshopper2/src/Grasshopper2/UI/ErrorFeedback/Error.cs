using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Grasshopper2.UI.ErrorFeedback;

/// <summary>
/// Represents information about errors that may or may not occur.
/// </summary>
public sealed class Error
{
  /// <summary>
  /// Creates a new Error instance.
  /// </summary>
  /// <param name="context">Context for the error, no longer than 50 characters. This is typically the
  /// title of the error bubble.</param>
  /// <param name="exception">Optional exception that will be used to populate fields.</param>
  /// <exception cref="System.ArgumentNullException">Thrown when context is null or empty.</exception>
  public Error(string context, Exception exception = null)
  {
    // Null, empty and whitespace-only context are all refused with ArgumentNullException.
    if (string.IsNullOrWhiteSpace(context)) 
      throw new ArgumentNullException(nameof(context));
    // The limit enforced is 50 characters.
    if (context.Length > 50) 
      throw new ArgumentException("Context string may not exceed 100 characters.");

    Context = context;
    Exception = exception;
    Actions = new List<ErrorAction>();

    // Without an exception, Origin, Message and Location stay null until set by hand, and Show
    // leaves those fields out.
    if (exception != null)
    {
      Origin = HarvestOriginFromException(exception);
      Message = exception.Message;
      Location = HarvestLocationFromException(exception);
    }
  }

  #region Static Methods

  /// <summary>
  /// Prefers the throwing method as "Namespace.Type.Method()", then recurses into the inner
  /// exception, and falls back to the first stack trace line. Any failure yields null instead of
  /// throwing.
  /// </summary>
  private static string HarvestOriginFromException(Exception exception)
  {
    try
    {
      var method = exception.TargetSite;
      if (method != null)
        return $"{method.DeclaringType.Namespace}.{method.DeclaringType.Name}.{method.Name}()";
      var inner = exception.InnerException;
      if (inner != null)
        return HarvestOriginFromException(inner);
      // Throws if there is no stack trace; the catch below then returns null.
      return exception.StackTrace.SplitLines()[0];
    }
    catch
    {
      return null;
    }
  }

  private static string HarvestLocationFromException(Exception exception)
  {
    try
    {
      // Flag true = may return debug symbols
      var stackTrace = new StackTrace(exception, true);
      var frame = stackTrace.GetFrame(0);
      string file = frame.GetFileName();
      // Without symbols there is no file name, so no location is shown rather than a bare line
      // number.
      if (string.IsNullOrWhiteSpace(file))
        return null;
      return $"{file} line:{frame.GetFileLineNumber()}";
    }
    catch
    {
      return null;
    }
  }

  #endregion

  #region Properties

  /// <summary>
  /// Gets context information as provided by the user. Width is no more than 50 characters.
  /// 
  /// Context is used to inform users on what user action caused this error, e.g.
  /// 
  ///   "Failed to add object to canvas."
  /// 
  /// The associated error has occurred whilst the user was trying to add an object to a canvas. 
  /// </summary>
  public string Context { get; }

  /// <summary>
  /// Gets the exception that was thrown.
  /// </summary>
  public Exception Exception { get; }

  /// <summary>
  /// Gets or sets information pertaining to the origin of the error. Width is not limited.
  /// 
  /// Origin might describe the exact Grasshopper component or plug-in class that raised an error, e.g.
  /// 
  ///   "Galapagos.Canvas.CanvasProvider.CreateCanvas()"
  ///   
  ///   "Anemone.Program.ReceiveMessage()"
  /// </summary>
  public string Origin { get; set; }

  /// <summary>
  /// Sets origin information by connecting input strings with a '.' character.
  /// </summary>
  public void SetOrigin(params string[] elements)
  {
    Origin = string.Join(".", elements);
  }

  /// <summary>
  /// Gets or sets location information. Width is not limited.
  /// 
  /// Location is used to communicate where an error has been raised, e.g.
  /// 
  ///   "Anemone.LifeFormEvaluator.EvaluateLifeForm() line:1448"
  ///   
  ///   "Curve.Curve.ClosestPoint() line:257"
  ///   
  ///   "C:\software\Grasshopper2\components\Anemone\LifeFormEvaluator.cs line:17
  /// </summary>
  public string Location { get; set; }

  /// <summary>
  /// Sets location information in an optimized way.
  /// </summary>
  public void SetLocation(string file, int line)
  {
    Location = $"{file} line:{line}";
  }

  /// <summary>
  /// Gets or sets a descriptive message that describes how the error came about.
  /// 
  /// Message typically contains information of the .NET Exception.Message property, and may be
  /// extended by the Grasshopper2.UI system as required. A message may be as simple as:
  /// 
  ///   "System.NullReferenceException: Object reference not set to an instance of an object.",
  ///   
  /// Or carry more information when paramount:
  /// 
  ///   "System.ArgumentOutOfRangeException: Count must be positive and count must refer to a location within the string/array/collection.Parameter name: count"
  /// </summary>
  public string Message { get; set; }

  /// <summary>
  /// Gets or sets additional information about the error. This may carry a human readable description
  /// of how the error came about, i.e. an explanation of how the error was triggered.
  /// </summary>
  public string Explanation { get; set; }

  /// <summary>
  /// Gets or sets suggestions on how an error may be remedied, e.g.
  ///
  ///   "There are 3 arguments missing for the call Add(a, b, c)"
  ///   
  ///   "Check that COM is properly connected to Excel" 
  /// </summary>
  public string Suggestions { get; set; }

  /// <summary>
  /// Gets or sets the error identifier, according to Diagnostics.Logger
  /// </summary>
  public Guid ErrorId { get; set; }

  #endregion

  /// <summary>
  /// Gets the actions associated with this error.
  /// </summary>
  public List<ErrorAction> Actions { get; }

  /// <summary>
  /// Shows a non-modal error frame close to the current mouse position.
  /// </summary>
  /// <param name="expandedFields">Specifies a custom set of collapsible fields. By default, only Message is expanded.</param>
  public void Show(ErrorFields expandedFields = ErrorFields.Common)
  {
    Show(global::Eto.Forms.Mouse.Position, expandedFields);
  }

  /// <summary>
  /// Shows a non-modal error frame at a particular location.
  /// </summary>
  /// <param name="location">Location where the error frame will be anchored.</param>
  /// <param name="expandedFields">Specifies a custom set of collapsible fields. By default, only Message is expanded.</param>
  public void Show(PointF location, ErrorFields expandedFields = ErrorFields.Common)
  {
    Show(location, false, expandedFields);
  }

  /// <summary>
  /// Shows a modal error frame at a default location.
  /// </summary>
  /// <param name="expandedFields">Specifies a custom set of collapsible fields. By default, only Message is expanded.</param>
  public void ShowModal(ErrorFields expandedFields = ErrorFields.Common)
  {
    // With no position given, the modal frame is anchored at (300, 300) on screen.
    ShowModal(new PointF(300, 300), expandedFields);
  }

  /// <summary>
  /// Shows a modal error frame at a particular location.
  /// </summary>
  /// <param name="location">Location where the error frame will be anchored.</param>
  /// <param name="expandedFields">Specifies a custom set of collapsible fields. By default, only Message is expanded.</param>
  public void ShowModal(PointF location, ErrorFields expandedFields = ErrorFields.Common)
  {
    Show(location, true, expandedFields);
  }

  /// <summary>
  /// Only fields with text appear, in a fixed order; each is folded unless its flag is set in
  /// fields.
  /// </summary>
  private void Show(PointF location, bool modal, ErrorFields fields)
  {
    var controls = new List<ErrorControl>();
    if (!string.IsNullOrWhiteSpace(Origin))
      controls.Add(new ErrorLabel(OpenColor.Red9, OpenColor.Gray0, nameof(Origin), Origin, folded: !fields.HasFlag(ErrorFields.Origin)));
    if (!string.IsNullOrWhiteSpace(Location))
      controls.Add(new ErrorLabel(OpenColor.Red8, OpenColor.Gray0, nameof(Location), Location, folded: !fields.HasFlag(ErrorFields.Location)));
    if (!string.IsNullOrWhiteSpace(Message))
      controls.Add(new ErrorLabel(OpenColor.Red7, OpenColor.Gray0, nameof(Message), Message, folded: !fields.HasFlag(ErrorFields.Message)));
    if (!string.IsNullOrWhiteSpace(Explanation))
      controls.Add(new ErrorLabel(OpenColor.Yellow9, OpenColor.Gray0, nameof(Explanation), Explanation, folded: !fields.HasFlag(ErrorFields.Explanation)));
    if (!string.IsNullOrWhiteSpace(Suggestions))
      controls.Add(new ErrorLabel(OpenColor.Yellow8, OpenColor.Gray0, nameof(Suggestions), Suggestions, folded: !fields.HasFlag(ErrorFields.Suggestions)));
    if (Actions.Count > 0)
    {
      controls.Add(new ErrorSeparator());
      for (int i = 0; i < Actions.Count; i++)
      { 
        var action = Actions[i];
        // Background shade fades with position: action 0 gets level 4, action 1 level 3, and from
        // action 4 onward level 0.
        var annotationLevel = (4 - i).Clip(0, 9);
        // Apex shade steps down from 9 and stops at 6, so actions 3 and later share level 6.
        var apex = (9 - i).Clip(6, 9);
        var annotationColour = OpenColor.Create(OpenColor.Family.Teal, annotationLevel);
        var apexColour = OpenColor.Create(OpenColor.Family.Teal, apex);
        controls.Add(new ErrorButton(
        back: annotationColour,
        fore: OpenColor.Gray7,
        apex: apexColour,
        title: $"Action #{i + 1}",
        text: action.Name,
        info: action.Info, action.Action));
      }
    }
    // The identifier row is only added when an id has been assigned.
    if (ErrorId != Guid.Empty)
      controls.Add(new ErrorLabel(OpenColor.Cyan8, OpenColor.Gray0, "Id", ErrorId.ToString(), folded: !fields.HasFlag(ErrorFields.Identifier)));

    var frame = new ErrorFrame(Context, controls.ToArray());
    if (modal)
      frame.ShowModal(location);
    else
      frame.Show(location);
  }
}
