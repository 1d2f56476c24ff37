/*
 * A base for components that own a Pins collection: it saves the collection under the "Pins" key
 * and reads it back when loaded, and it adds pin toggle buttons to the input panel.
 * AppendPinToggles records which pins are attached and at which index. It then builds one push
 * option for each supported pin type that has a registered proxy. Each option's callback shares
 * that record, so a detached pin and its index are remembered and restored on reattach. Attach and
 * detach go through the document's undo system and restart the solution.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper.Components
{
  public abstract class ComponentWithPins : Component, IPinCushion, IGuidAware
  {
    public abstract IEnumerable<Guid> SupportedPins { get; }

    /// <summary>
    /// Both constructors assign Pins, so the property is set once construction finishes.
    /// </summary>
    protected ComponentWithPins(UI.Nomen nomen) : base(nomen)
    {
      Pins = new Pins(this);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable("Pins", Pins);
    }

    /// <summary>
    /// If the reader has no "Pins" child, a new Pins is built the same way as in the Nomen
    /// constructor.
    /// </summary>
    protected ComponentWithPins(IReader reader) : base(reader)
    {
      var readerPins = reader.FindReader("Pins");
      if (readerPins != null)
        Pins = new Pins(this, readerPins);
      else
        Pins = new Pins(this);
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);

      AppendPinToggles(panel);
    }

    /// <summary>
    /// Returns early when there is no document, because every toggle needs the document's objects,
    /// undo and solution.
    /// </summary>
    protected void AppendPinToggles(InputPanel panel)
    {
      var doc = Document;
      if (doc == null) return;

      // Maps pin type to the attached pin and its index. Every toggle callback captures this
      // dictionary, so it stays alive after this method returns and keeps track of detached pins.
      var pinCache = new Dictionary<Guid, PinState>();
      {
        foreach (var pin in Pins.AboveAndBelow)
        {
          if (Pins.IsPinned(pin, out var index))
            pinCache.Add(pin.PinTypeId, new PinState(pin, index));
        }
      }

      var options = new List<PushOption>();

      foreach (var typeId in SupportedPins)
      {
        var pinProxy = ObjectProxies.FindById(typeId);
        // Supported types without a proxy get no toggle.
        if (pinProxy == null) continue;

        // The toggle starts on only if a pin of this type is attached right now.
        var state = pinCache.TryGetValue(typeId, out var cache);

        var name = pinProxy.Nomen.Name.ToLowerInvariant();
        var nomen = new UI.Nomen
        (
          "Toggle Pin",
          $"Attach or detach {Prose.DefaultArticle(name)} {name} pin.",
          Guid.NewGuid().ToString(),
          Guid.NewGuid().ToString()
        );
        var option = new PushOption
        (
          pinProxy.Icon,
          nomen,
          state,
          v =>
          {
            if (v)
            {
              // Attach pin.
              if (Pins.IsPinned(typeId, out _)) return;

              // Reattach path: the cached pin instance is reused at the index it had when it was
              // detached, instead of emitting a new object.
              if (pinCache.TryGetValue(typeId, out var cachedState))
              {
                var actions = new ActionList();
                actions.Add(new PivotAction(cachedState.Pin));

                if (Pins.Pin(cachedState.Pin, this, cachedState.Index, actions))
                  doc.Undo.Do(new VerbNoun("Attach", cachedState.Pin.Nomen.Name), actions);
              }
              else
              {
                // Search for new object with the desired type within the document.
                var obj = pinProxy.Emit();
                if (obj is IPin pin)
                {
                  // A new pin is placed at this component's pivot offset by (0, -50), and its
                  // creation is recorded so undo removes it.
                  doc.Objects.Add(obj, this.Attributes.Pivot.Move(0, -50));
                  var actions = new ActionList();
                  actions.Add(new CreateObjectAction(obj));
                  if (Pins.Pin(pin, this, 0, actions))
                  {
                    pinCache.Add(typeId, new PinState(pin, 0));
                    doc.Undo.Do(new VerbNoun("Attach", obj.Nomen.Name), actions);
                  }
                }
              }

              // The solution restarts after any attach attempt that gets past the already-pinned
              // guard, even if Pin returned false.
              doc.Solution.Start();
            }
            else
            {
              // Detach pin.
              if (Pins.IsPinned(typeId, out var index))
              {
                var obj = doc.Objects.Find(Pins[index]) as IPin;
                if (obj != null)
                {
                  // Remove then Add overwrites any earlier entry, so the cache holds the index
                  // from this detach.
                  pinCache.Remove(typeId);
                  pinCache.Add(typeId, new PinState(obj, index));

                  var actions = new ActionList();
                  if (Pins.Unpin(obj, actions))
                  {
                    actions.Add(new PivotAction(obj));
                    // The seed comes from the pin's InstanceId, so a given pin moves by the same
                    // offset on every detach: x in 50..69 and y in -30..-11.
                    var random = new Random(obj.InstanceId.GetHashCode());
                    obj.Attributes.Move(random.Next(50, 70), random.Next(-30, -10));

                    doc.Undo.Do(new VerbNoun("Detach", obj.Nomen.Name), actions);
                    doc.Solution.Start();
                  }
                }
              }
            }
          }
        )
        {
          Optional = true,
          OnColour = OpenColor.Yellow3
        };
        options.Add(option);
      }

      // With no usable pin types, no "Pins" category is added.
      if (options.Count == 0) return;

      using (panel.BeginCategory("Pins"))
      {
        var bar = panel.AddBar(false, options.ToArray());
        bar.ElementHeight = 26;
      }
      // The category is placed below "State" and then renamed "State".
      panel.MoveCategoryBelow("Pins", "State");
      panel.RenameCategory("Pins", "State");
    }

    public Pins Pins { get; }

    /// <summary>
    /// Passes id remapping on to Pins, for example when objects get new ids.
    /// </summary>
    void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
    {
      Pins?.ApplyIdMap(map);
    }

    /// <summary>
    /// Pairs a pin with the index it held among the pins, so reattachment can restore its position.
    /// </summary>
    private readonly struct PinState
    {
      public PinState(IPin pin, int index)
      {
        Pin = pin;
        Index = index;
      }

      public IPin Pin { get; }
      public Guid Type => Pin.PinTypeId;
      public int Index { get; }
    }
  }
}
