/*
 * Makes a tree parameter that adds itself to the shout registry in its document's Globals and
 * removes itself from the old document's registry whenever it changes document. Its input panel
 * counts the listeners and other objects that the registry reports as referencing it. It also
 * offers a button that drops a new Listen object, named with this Shout's instance id, beside it
 * and starts a solution. ShoutAttributes draws it as a floating parameter with an inlet but no
 * outlet.
 */
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Traits;
using Grasshopper.Undo;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Toolbar;
using Arrangement = Grasshopper.Doc.Arrangement;
using Grasshopper.Doc.Attributes.Layout;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-0f71-4e41-9379-bbc5c94e3bfb")]
  public sealed class Shout : Parameter
  {
    static readonly Nomen _nomen = new Nomen(
      "Shout",
      "An object which broadcasts its values to all parameters and expressions willing to listen.",
      "Params",
      "Util",
      subCategorySortIndex: 1,
      rank: Rank.Important);

    /// <summary>
    /// New shouts start with the user name "Name"; the reader constructor does not set one, so the
    /// stored name is kept.
    /// </summary>
    public Shout() : base(_nomen, Access.Tree)
    {
      UserName = "Name";
      Access = Access.Tree;
      Requirement = Requirement.MayBeMissing;
      DocumentChanged += DocumentChangedHandler;
    }

    /// <summary>
    /// Removal from the old document comes before addition to the new one, so the shout stays
    /// registered only with its current document.
    /// </summary>
    private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
    {
      e.OldDocument?.Globals.RemoveShout(this);
      e.NewDocument?.Globals.AddShout(this);
    }

    /// <summary>
    /// Deserialised shouts need the same handler, or moving them between documents would leave the
    /// registries out of step.
    /// </summary>
    public Shout(IReader reader) : base(reader)
    {
      DocumentChanged += DocumentChangedHandler;
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
    }

    protected override IAttributes CreateAttributes() => new ShoutAttributes(this);

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel);

      AppendCreateListenerInput(panel);
    }

    private void AppendCreateListenerInput(InputPanel panel)
    {
      // ReSharper disable once VariableHidesOuterVariable, LocalFunctionHidesMethod
      void ListListenHandler()
      {
      }

      // ReSharper disable once VariableHidesOuterVariable, LocalFunctionHidesMethod
      void ListOtherHandler()
      {
      }

      // Without a document, both counts are zero and the "No …" phrasings are chosen.
      IDocumentObject[] listeners, otherReferences;

      if (Document == null)
      {
        listeners = new IDocumentObject[0];
        otherReferences = new IDocumentObject[0];
      }
      else
      {
        Document.Globals.FindReferences(this, out listeners, out otherReferences);
      }

      using (panel.BeginCategory("Listeners"))
      {
        var iconListen = AbstractIcon.FromName("Listen");

        // The four texts cover zero, one, two and more referencing objects, the last with the
        // count put in for {0}.
        var nomenListen = new Nomen(
          "All Listeners",
          Prose.PluralPhrasing(
            listeners.Length,
            "No Listener objects depend on this Shouting object.",
            "Show the one Listener object which depends on this Shouting object.",
            "Show both Listener objects which depend on this Shouting object.",
            "Show all {0} Listener objects which depend on this Shouting object."));

        var iconOther = StandardIcons.ModifierExpression();

        var nomenOther = new Nomen(
          "All Other References",
          Prose.PluralPhrasing(
            otherReferences.Length,
            "No other objects depend on this Shouting object.",
            "Show the one other object which depends on this Shouting object.",
            "Show both other objects which depend on this Shouting object.",
            "Show all {0} other objects which depend on this Shouting object."));

        var iconCreate = AbstractIcon.FromName("CreateListen");

        var nomenCreate = new Nomen(
          "Create Listener",
          "Add a listener with an automatic connection to this Shouting object."
        );

        var bar = panel.AddBar();
        bar.AddPushButton(iconListen, nomenListen, ListListenHandler);
        bar.AddPushButton(iconOther, nomenOther, ListOtherHandler);
        // Spacers push the create button away from the two listing buttons.
        bar.AddSpacer(string.Empty, 26, 104);
        bar.AddSpacer();
        bar.AddPushButton(iconCreate, nomenCreate, () =>
        {
          // The Listen object's user name is this shout's InstanceId text, which ties it to this
          // shout.
          var relay = new Listen
          {
            UserName = InstanceId.ToString()
          };

          // The listener is dropped 100 units right of the shout's right edge, and only when the
          // canvas shows this shout's document; otherwise the button does nothing.
          if (Editor.Instance.Canvas.Document == Document)
          {
            Document.Methods.DropObject(
              relay,
              Attributes.Bounds.MiddleRight.Move(
                100,
                0));
            Document.Solution.Start();
          }
        });
        bar.ElementHeight = 24;
      }
    }
  }

  public sealed class ShoutAttributes : FloatingParameterAttributes
  {
    public ShoutAttributes(Shout owner) : base(owner)
    {
    }

    /// <summary>
    /// Accepts incoming wires only; its values are not passed on through an outgoing wire.
    /// </summary>
    public override bool HasInlet => true;

    public override bool HasOutlet => false;

    public override void Draw(Context context, Skin skin)
    {
      base.Draw(context, skin);
    }
  }
}
