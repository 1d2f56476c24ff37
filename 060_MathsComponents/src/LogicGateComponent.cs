using System;
using System.Runtime.InteropServices;
using Eto.Drawing;
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;

namespace MathsComponents;

/// <summary>
/// Implements basic logic gate with an operator and 2 inputs. The 6 operators are AND, OR, XOR, NAND, NOR, and XNOR
/// </summary>
[IoId("00000000-0f4d-4cde-bbd0-abcc7dfc6f77")]
[Author("JordanP")]
public sealed class LogicGateComponent : Component
{
  /// <summary>
  /// Create a new "And" component.
  /// </summary>
  public LogicGateComponent()
    : base(
      new Nomen("Logic Gate",
        "Apply one of the six binary boolean operators to a pair of boolean values. The OR, AND, XOR, NAND, NOR, and XNOR operators can be found in the component menu.",
        "Maths", "Operator"))
  {
    // The handler removes itself once the component joins a document. A parameterless instance
    // then falls back to AND if nothing set an operator first.
    DocumentChanged += DocumentChangedHandler;
  }

  /// <summary>
  /// Create a new logic gate component with the given operator.
  /// </summary>
  public LogicGateComponent(string operation) : this()
  {
    // Setting Operator already updates the icon. The explicit ModifyIcon call repeats that work.
    this.Operator = operation;
    this.ModifyIcon(LogicGateComponentAttributes.ResolveIcon(this.Operator));
  }

  /// <summary>
  /// Create the logic gate component for deserialisation.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public LogicGateComponent(IReader reader) : base(reader)
  {
    // Restore the logic operator.
    // Note that we take advantage of the X.Operator property 
    // to also set the value back to the same state it was in before.
    // This saves us some extra code in the updater function.
    this.Operator = this.CustomValues.Get("Operator", "AND");
  }

  /// <summary>
  /// Only the first attach to a document matters. Detach events, where NewDocument is null, leave
  /// the handler subscribed.
  /// </summary>
  private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
  {
    // If the object has been added to a document, disable the handling of this event.
    if (e.NewDocument is not null)
    {
      this.DocumentChanged -= this.DocumentChangedHandler;

      // At this point, if no value was set, we can default to the And component.
      if (string.IsNullOrEmpty(this._operatorName))
      {
        // _operatorName is checked directly, because the Operator getter never returns empty.
        this.Operator = "AND";
      }
    }
  }

  #region Core Component Lifecycle

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // Each logical operation allows two values to make comparisons.
    // The first is named and required them ranges from 1 minimum to 1 maximum. We are comparing A to B.
    // This symbolizes that this parameter should only be sent a
    // single value rather than a tree or a list.
    inputs.AddBoolean("Operand A", "A", "First operand.", Access.Item)
      .Set(true);

    // Further inputs can be added as needed.
    // Like the first, we are going to only use one single value.
    inputs.AddBoolean("Operand B", "B", "Second operand.", Access.Item)
      .Set(false);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    // One response will be given by the calculation. The boolean value
    // is the most fundamental possible result a logical operator can yield.
    outputs.AddBoolean("Result", "R", "Result of binary operation.", Access.Item);
  }

  /// <inheritdoc />
  protected override IAttributes CreateAttributes()
  {
    // Use a custom attribute object that provides custom drawing for the component.
    return new LogicGateComponentAttributes(this);
  }

  /// <inheritdoc />
  public override void AppendToInputPanel(InputPanel panel)
  {
    // Add default component appends for name and run/pause state
    this.AppendUserNameInput(panel);
    this.AppendStateInput(panel, true, false);

    // Add the operator input, and then control for mixing values.
    this.AppendOperatorInput(panel);
    // Order sets the panel layout: name, state, operator buttons, then mixing.
    this.AppendMetaMixingInput(panel);
  }

  private void AppendOperatorInput(InputPanel panel)
  {
    // Start with a category that makes it clear
    // this is the operator's settings area.
    using (panel.BeginCategory("Operator"))
    {
      // Start defining the belts of buttons that resemble a set of
      // toggles. This allows users to see all of the options they have,
      // navigate them using their imaginations, and experiment with
      // which one they need.
#pragma warning disable CA1859
      Bar bar0 = panel.AddBar(false);
      Bar bar1 = panel.AddBar(false);
      Bar bar2 = panel.AddBar(false);
#pragma warning restore CA1859

      // Create a place where we can store a reference to
      // all of these fresh new buttons we're going to make.
      RadioToggle[] options = new RadioToggle[0];

      // Provide a list of all of the legal values for this component
      // alongside the colours used for each of them.
      string prompt = "Apply the _ operator to two boolean values.";
      // Names and colours are matched by index, so both arrays must keep the same length and
      // order. The bar selection below assumes six entries, two per bar.
      string[] names = { "AND", "NAND", "OR", "NOR", "XOR", "XNOR" };
      Color[] colours =
      {
        OpenColor.Cyan6,
        OpenColor.Cyan7,
        OpenColor.Yellow7,
        OpenColor.Yellow8,
        OpenColor.Pink6,
        OpenColor.Pink7
      };
      options = new RadioToggle[names.Length];

      // Go through each candidate value and
      // create a radio toggle for it:
      for (int i = 0; i < names.Length; i++)
      {
        // This will store the value of the operator
        string op = names[i];

        // Select the correct bar to use
        Bar b = (i < 2) ? bar0 : (i < 4) ? bar1 : bar2;

        // Create the button
        Nomen n = new(op, prompt.Replace("_", op), rank: Rank.Obscure);
        // The initial checked state compares names case-sensitively. This holds because Operator
        // always stores the upper-case form.
        options[i] = b.AddRadioToggle(null, n, Operator == op, (s) =>
        {
          // When pressed, if the button is now toggled, assign
          // the checked state of this item to the component.
          if (s)
          {
            selectOption(op);
          }
        });

        // We're making this logic gate button coloured
        // instead of the default grey.
        options[i].OnColour = colours[i];
      }

      // selectOption acts as the radio group: it sets the matching toggle and clears all the
      // others by hand.
      void selectOption(string name)
      {
        // Confirm that the incoming value is one of the
        // options that's built-in to this component.
        foreach (RadioToggle toggle in options)
        {
          string content = toggle.Nomen.Name;
          if (string.Equals(content, name, StringComparison.OrdinalIgnoreCase))
          {
            // Expire and then Start make the canvas recompute with the new operator straight away.
            // Document may be null before the component is placed.
            this.Operator = name;
            this.Expire();
            this.Document?.Solution.Start();
          }
          else
          {
            toggle.SetState(false);
          }
        }

        // All three bars are invalidated because the toggle that was cleared may sit on a
        // different bar from the one pressed.
        bar0.Invalidate();
        bar1.Invalidate();
        bar2.Invalidate();
      }
    } /* using panel.BeginCategory() */
  }

  #endregion
  #region Preferences

  /// <summary>
  /// _operatorName and _operator are always assigned together in the Operator setter. _operator
  /// stays null only if the setter never runs.
  /// </summary>
  private string _operatorName;
  private Func<bool, bool, bool> _operator;

  /// <summary>
  /// Gets or sets which operator this
  /// instance of the logic gate will use.
  /// </summary>
  /// <seealso cref="LogicGateComponentAttributes"/>
  /// <seealso cref="GateHint"/>
  public string Operator
  {
    // The getter reports AND even while no operator has been assigned yet.
    get => this._operatorName ?? "AND";
    set
    {
      // Treat a blank name as the AND operator.
      if (string.IsNullOrWhiteSpace(value))
      {
        value = "AND";
      }

      // Only bother with an update if the name will change.
      // Because this will happen during a deserialisation event, this avoids making the
      // component work to unpack the icon for this operator again.
      if (string.Equals(this._operatorName, value, StringComparison.OrdinalIgnoreCase))
      {
        // Names are compared ignoring case, so "and" after "AND" does no work, including no icon
        // reload.
        return;
      }

      // Unknown names fall through to AND. The stored name is then "AND", not the value that was
      // given.
      switch (value.ToUpperInvariant())
      {
        case "AND":
          this._operatorName = "AND";
          this._operator = (a, b) => a & b;
          break;
        case "NAND":
          this._operatorName = "NAND";
          this._operator = (a, b) => !(a & b);
          break;
        case "OR":
          this._operatorName = "OR";
          this._operator = (a, b) => a | b;
          break;
        case "NOR":
          this._operatorName = "NOR";
          this._operator = (a, b) => !(a | b);
          break;
        case "XOR":
          this._operatorName = "XOR";
          this._operator = (a, b) => a ^ b;
          break;
        case "XNOR":
          this._operatorName = "XNOR";
          // XNOR is written as equality: it is true when both operands match.
          this._operator = (a, b) => a == b;
          break;
        default:
          this._operatorName = "AND";
          this._operator = (a, b) => a & b;
          break;
      }

      this.ModifyNameAndInfo($"{this.Operator} Operator",
        $"Apply the {this.Operator} operator to two boolean arguments.");
      this.ModifyIcon(LogicGateComponentAttributes.ResolveIcon(this.Operator));
      // The name is persisted under "Operator", the same key the reader constructor reads back
      // with an "AND" default.
      this.CustomValues.Set("Operator", this._operatorName);
    }
  }

  #endregion
  #region Logic Processing

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Missing operands count as false. With the AND operator, an empty input therefore gives
    // false.
    if (!access.GetItem(0, out bool a))
    {
      a = false;
    }
    if (!access.GetItem(1, out bool b))
    {
      b = false;
    }

    if (this._operator is null)
    {
      access.AddError("Unset Operator", "The operator logic was not properly set.");
      return;
    }

    access.SetItem(0, this._operator(a, b));
  }

  #endregion
}
