using System;
using System.Drawing;
#if WINFORMS
using System.Windows.Forms;
#endif
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.GH1.IO;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

using RhinoCodePluginGH.Controls;
using RhinoCodePluginGH.Parameters;
using GrasshopperComponent = Grasshopper.Kernel.GH_Component;

namespace RhinoCodePluginGH.Components
{
  /// <summary>
  /// Unified scripting component
  /// </summary>
  public sealed class ScriptComponent : BaseScriptComponent<Parameters.ScriptParam, ScriptLibraryParam>
  {
    #region Static instance creation
    public static IGH_Component Create(string title, string source,  Bitmap icon = default, bool emptyParams = false)
    {
      var script = new Grasshopper1Script(source) { Title = title };

      var component = new ScriptComponent();
      // custom icon override
      component.m_icon = icon ?? component.m_icon;

      // Languages must be initialised from the script's own language spec before the script is
      // attached.
      component.Context.InitLanguages(script.LanguageSpec, null);
      // Parameters are not forced onto the component at creation, so the script can be attached
      // without its declared inputs and outputs being applied straight away.
      component.Context.EnforceParamsOnCreate = false;
      component.Context.SetScript(script);
      // Emptying the parameters is optional and happens only after the script is set, so it
      // discards whatever parameters the script declared.
      if (emptyParams)
      {
        component.Params.Clear();
        // delegated params need registration
        component.VariableParameterMaintenance();
      }
      // Rebuild last, once icon, languages, script and parameters are all in their final state.
      ((RhinoCodePlatform.GH.Context.IScriptObject)component).ReBuild();
      return component;
    }
    #endregion

    public ScriptComponent()
      : base(GH_ArchiveIO.GH1ScriptComponentGeneric, "ScriptComponent", "ScriptComponent", "Script", "S", "Scripting component", "Maths", "Script")
    {
      // Every component owns its own context, created here with the component as its owner, before
      // anything else can query it.
      Context = new ScriptContext(this);
    }

    public override void CreateAttributes()
    {
      Attributes = new ScriptComponentAttributes(this);
    }

    #region Nested ComponentAttributes

    /// <summary>
    /// Draws and handles the edit and choose-language buttons. They are live only while the
    /// component has no script and does not take its script from an input parameter.
    /// </summary>
    class ScriptComponentAttributes : ComponentAttributes
    {
      private readonly ButtonState _editButtonState = new ButtonState();
      private readonly ButtonState _chooseButtonState = new ButtonState();

      #region Write ButtonState
      static readonly Eto.Drawing.Padding s_buttonPadding = new Eto.Drawing.Padding(2, 2, 2, 2);
      /// <summary>
      /// A width of -1 leaves the width open; only the height is fixed here.
      /// </summary>
      static readonly Eto.Drawing.Size s_buttonSize = new Eto.Drawing.Size(-1, 22);
      static readonly Eto.Drawing.Size s_otherbuttonSize = new Eto.Drawing.Size(-1, 14);
      static readonly Eto.Drawing.Size s_buttonIconSize = new Eto.Drawing.Size(16, 16);
      static readonly Eto.Drawing.Size s_dotSize = new Eto.Drawing.Size(4, 4);

      sealed class ButtonState
      {
        public Rectangle Bounds { get; private set; }
        public bool HasBounds { get; private set; }
        public bool Pressed { get; set; }

        public void SetBounds(Rectangle bounds)
        {
          Bounds = bounds;
          HasBounds = true;
        }

        public void Reset()
        {
          Bounds = Rectangle.Empty;
          HasBounds = false;
          Pressed = false;
        }

        /// <summary>
        /// Static and writable, so the same instance is shared by every user of this field.
        /// </summary>
        public static ButtonState Empty = new ButtonState();
      }
      #endregion

      public ScriptComponentAttributes(ScriptComponent owner) : base(owner)
      { }

      public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
      {
        int x = (int)canvasPoint.X;
        int y = (int)canvasPoint.Y;

        Rhino.Runtime.Code.Languages.ILanguage language;
        // The edit tooltip needs a resolved language for its icon and name. Without one, a point
        // inside the edit button falls through to the choose tooltip or the default tooltip.
        if (_editButtonState.Bounds.Contains(x, y) && TryGetLanguage(out language))
        {
          string longName = LanguagesVM.GetLanguageNameWithMaybeMajor(language.Id);
          Bitmap icon = AssemblyResources.GetEditorLanguageBitmap(language.Id);

          e.Icon = icon;
          e.Title = $"Edit {longName}";
          e.Text = $"Click here to create new {longName} script";
        }
        else if (_chooseButtonState.Bounds.Contains(x, y))
        {
          e.Title = "Choose Language";
          e.Text = "Click here to choose from list of supported scripting languages";
        }
        else
        {
          base.SetupTooltip(canvasPoint, e);
        }
      }

      public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
      {
        var owner = (ScriptComponent)m_owner;
        var context = owner.Context;
        // Edit button pressed
        if (!(owner.Context.HasScript || owner.UsingScriptInputParam) && _editButtonState.Pressed)
        {
          var language = context.GetDefaultLanguage(); 
          if (language != null)
          {
            // reset pressed state on mouse up
            _editButtonState.Pressed = false;
            // Open script in editor tab
            PrepareAndOpenScript(language);
            // Release ends the mouse interaction here, so the base handler never sees this click.
            return GH_ObjectResponse.Release;
          }
        }

#if WINFORMS // mouse buttons and menus are Windows Forms types: only in the build on the older SDK's Windows Forms build
        // Choose button pressed
        if (_chooseButtonState.Pressed)
        {
          // reset pressed state on mouse up
          _chooseButtonState.Pressed = false;
          // Choose Language lang menu
          ShowLanguageSelectMenu(sender, e);
          return GH_ObjectResponse.Release;
        }
#endif

        // Update click State
        return base.RespondToMouseUp(sender, e);
      }

#if WINFORMS // mouse buttons and menus are Windows Forms types: only in the build on the older SDK's Windows Forms build
      public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
      {
        var owner = (ScriptComponent)m_owner;

        // Once a script exists, mouse handling is left entirely to the standard component
        // behaviour.
        if (owner.Context.HasScript || owner.UsingScriptInputParam)
          return base.RespondToMouseDown(sender, e);

        bool anypressed = false;
        var click = new Point((int)e.CanvasLocation.X, (int)e.CanvasLocation.Y);
        void checkPressed(ButtonState state)
        {
          // Only the left mouse button can press a button, and only when the click falls inside
          // that button's bounds.
          if (MouseButtons.Left == e.Button)
          {
            if (state.Bounds.Contains(click))
            {
              state.Pressed = true;
            }
          }

          // Keep state if true
          anypressed |= state.Pressed;
        }

        // On Mouse Down migth be too soon, we want mouse up
        checkPressed(_editButtonState);
        checkPressed(_chooseButtonState);
        if (!anypressed)
          return base.RespondToMouseDown(sender, e);

        sender.Refresh();
        return GH_ObjectResponse.Handled;
      }
#endif

      protected override void Render(
        GH_Canvas canvas,
        Graphics graphics,
        GH_CanvasChannel channel)
      {
        base.Render(canvas, graphics, channel);

        // The buttons are drawn only on the objects channel, on top of the standard capsule that
        // the base class has already drawn.
        if (channel != GH_CanvasChannel.Objects)
          return;

        var owner = (ScriptComponent)m_owner;
        if (!(owner.Context.HasScript || owner.UsingScriptInputParam))
        {
          // Buttons are hidden while progress is shown or the component is locked.
          if (!m_hasprogress && !owner.Locked)
          {
            // A button without bounds has not been laid out yet, so it is not drawn.
            if (_editButtonState.HasBounds)
              DrawEditButton(canvas, graphics, channel);
            if (_chooseButtonState.HasBounds)
              DrawChooseButton(canvas, graphics, channel);
          }
        }
      }

      void DrawEditButton(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) => DrawButton(graphics, _editButtonState);

      void DrawChooseButton(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) => DrawButton(graphics, _chooseButtonState);

      void DrawButton(Graphics graphics, ButtonState state)
      {
        using var capsule = GH_Capsule.CreateCapsule(state.Bounds, state.Pressed ? GH_Palette.Black : GH_Palette.Normal);
        capsule.Render(graphics, Selected, m_owner.Locked, false);
      }

      bool TryGetLanguage(out Rhino.Runtime.Code.Languages.ILanguage language)
      {
        language = default;
        var spec = ((ScriptComponent)m_owner).Context.GetLanguageSpec();
        // The wildcard spec names no concrete language, so there is nothing to query for.
        if (LanguageSpec.Any == spec)
          return false;

        language = RhinoCode.Languages.QueryLatest(spec);
        return null != language;
      }

#if WINFORMS // mouse buttons and menus are Windows Forms types: only in the build on the older SDK's Windows Forms build
      void ShowLanguageSelectMenu(GH_Canvas sender, GH_CanvasMouseEvent e)
      {
        var menu = new ToolStripDropDownMenu();

        var context = ((ScriptComponent)m_owner).Context;
        var defaultLanguage = context.GetDefaultLanguage();
        // The result is ignored. If no language is found, the variable stays null and the
        // selection falls back to the default language.
        TryGetLanguage(out var language);

        foreach (var lang in context.SupportedLanguages)
        {
          var longName = LanguagesVM.GetLanguageNameWithMaybeMajor(lang.Id);

          // An entry is enabled only when its language reports ready and the default language is
          // not the wildcard. The ticked entry is the component's own language, or the default
          // language when it has none.
          menu.Items.Add(new MenuLanguageItem(lang, $"Edit {longName}", AssemblyResources.GetEditorLanguageBitmap(lang.Id, RhinoCodeEditor.UI.IconSize.Compact), Menu_ScriptLanguageChangedClicked, enabled: lang.Status.IsReady && defaultLanguage?.Id != LanguageSpec.Any, @checked: (language?.Id ?? defaultLanguage?.Id).Matches(lang.Id))
          {
            ToolTipText = $"Create and edit new {longName} script"
          });
        }

        menu.Show(sender, e.ControlLocation);
      }


      void Menu_ScriptLanguageChangedClicked(object sender, EventArgs e)
      {
        var language = ((MenuLanguageItem)sender).Language;

        PrepareAndOpenScript(language);
      }
#endif

      void PrepareAndOpenScript(Rhino.Runtime.Code.Languages.ILanguage language)
      {
        var owner = (ScriptComponent)m_owner;
        var context = owner.Context;
        // Nothing is redrawn or opened unless the context accepts the language.
        if(context.TryPrepareScript(language))
        {
          // The layout is redrawn first so the capsule loses its buttons before the editor opens.
          RedrawComponentCapsule();
          // clean potential messages in runtime messages output
          owner.ClearRuntimeMessages();

          context.OpenScript();
        }

      }

      void RedrawComponentCapsule()
      {
        // re-draw component after script setup
        ExpireLayout();
        Instances.RedrawCanvas();
      }
    }

    #endregion
  }
}
