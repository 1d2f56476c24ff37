/*
 * Shows details of one object proxy in a small window with three controls stacked top to bottom.
 * The first is a drawn preview, numbered pin labels and a state badge, the second a web view
 * listing the object's name, info and parameters, and the third a text area. Setting Proxy redraws
 * the preview and rebuilds the HTML. While the form is shown, it listens to the static
 * ObjectBrowserForm.StateChanged event so that the badge follows state changes.
 */
using DocumentationPlatform.Display;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Components;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using System;
using System.Collections.Generic;

namespace Grasshopper.UI.Canvas
{
  public sealed class ObjectPreviewForm : Form
  {
    private readonly Drawable _preview;
    private readonly WebView _web;
    private readonly TextArea _txt;
    private ObjectProxy _proxy;
    /// <summary>
    /// Text placed before the state label in the badge; it stays empty unless the owner is an
    /// ObjectBrowserForm that resolves an index for the proxy.
    /// </summary>
    private string _index;

    public ObjectPreviewForm()
    {
      this.Minimizable = false;
      this.Maximizable = false;
      this.ShowInTaskbar = false;
      this.Width = 500;
      this.Height = 800;
      this._preview = this.CreatePreview();
      this._web = this.CreateWeb();
      this._txt = this.CreateTxt();
      StackLayout stackLayout = new StackLayout()
      {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Orientation = Orientation.Vertical,
        Padding = (Padding) 5,
        Spacing = 5
      };
      stackLayout.Items.Add(new StackLayoutItem((Control) this._preview));
      stackLayout.Items.Add(new StackLayoutItem((Control) this._web, true));
      stackLayout.Items.Add(new StackLayoutItem((Control) this._txt));
      this.Content = (Control) stackLayout;
      // StateChanged is static, so the handler is added on Shown and removed on Closing. Delegates
      // built from the same method and target compare equal, so the removal finds the one that was
      // added.
      EventHandler<EventArgs> handlerStateChanged = (sender, args) => ObjectBrowserForm.StateChanged += new EventHandler<EventArgs>(this.StateChangedHandler);
      this.Shown += handlerStateChanged;
      EventHandler<System.ComponentModel.CancelEventArgs> handlerStateChanged2 = (sender, args) => ObjectBrowserForm.StateChanged -= new EventHandler<EventArgs>(this.StateChangedHandler);
      this.Closing += handlerStateChanged2;
    }

    private void StateChangedHandler(object sender, EventArgs e) => this._preview.InvalidateSafe();

    private Drawable CreatePreview()
    {
      Drawable preview = new Drawable();
      preview.Width = 300;
      preview.Height = 150;
      preview.Paint += new EventHandler<PaintEventArgs>(this.PreviewPaintHandler);
      return preview;
    }

    private void PreviewPaintHandler(object sender, PaintEventArgs e)
    {
      Graphics graphics = e.Graphics;
      graphics.Clear(SystemColors.Control);
      ObjectProxy proxy = this.Proxy;
      if (proxy == null)
        return;
      Rectangle clientSize = new Rectangle(Point.Empty, ((Container) this._preview).ClientSize);
      // The client rectangle is shrunk by AdjustSides(-10) to leave a margin around the drawn
      // object.
      clientSize = clientSize.AdjustSides(-10);
      // No painter runs before the object is drawn; OverlayPainter runs afterwards to add the pin
      // numbers.
      proxy.DrawDirect(graphics, (RectangleF) clientSize, (Action<Graphics, IDocumentObject>) null, new Action<Graphics, IDocumentObject>(this.OverlayPainter));
      this.DrawStateLabel(graphics);
    }

    /// <summary>
    /// Only components get labels. Inputs are numbered from 1, right-anchored 10 units left of each
    /// input's bounds, and outputs are left-anchored 10 units to the right, in half-transparent
    /// black.
    /// </summary>
    private void OverlayPainter(Graphics graphics, IDocumentObject obj)
    {
      if (!(obj is Component component))
        return;
      Color color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
      for (int index = 0; index < component.Parameters.InputCount; ++index)
      {
        IDocumentObject input = (IDocumentObject) component.Parameters.Input(index);
        graphics.DrawAnchoredText(StandardFonts.Sans(), color, (index + 1).ToString(), TextAnchor.CentreRight, input.Attributes.Bounds.MiddleLeft.Move(-10f, 0.0f));
      }
      for (int index = 0; index < component.Parameters.OutputCount; ++index)
      {
        IDocumentObject output = (IDocumentObject) component.Parameters.Output(index);
        graphics.DrawAnchoredText(StandardFonts.Sans(), color, (index + 1).ToString(), TextAnchor.CentreLeft, output.Attributes.Bounds.MiddleRight.Move(10f, 0.0f));
      }
    }

    private void DrawStateLabel(Graphics graphics)
    {
      // Called only after the paint handler has checked that Proxy is not null. Nothing is drawn
      // when StateStyling returns false for the resolved state.
      if (!ObjectBrowserForm.StateStyling(ObjectBrowserForm.ResolveState(this.Proxy.Id), out string label, out Color foreground, out Color background))
        return;
      Font font = StandardFonts.Mono(FontSize.Normal, FontStyle.Bold);
      string text = this._index + " " + label;
      SizeF sizeF = graphics.MeasureString(font, text);
      // The badge sits at the top-left corner with 4 units of extra width and 2 of extra height.
      // For example, text measuring 60 by 14 gets a 64 by 16 box.
      RectangleF textField = new RectangleF(0.0f, 0.0f, sizeF.Width + 4f, sizeF.Height + 2f);
      graphics.FillRectangle(background, textField);
      graphics.DrawTextInFrame(font, foreground, text, textField, TextAlignment.Center);
    }

    private WebView CreateWeb() => new WebView()
    {
      BackgroundColor = SystemColors.Control
    };

    /// <summary>
    /// Rebuilds the whole page on each call and replaces the web view's content. A missing proxy
    /// gives a single message; otherwise the page shows the name and info.
    /// </summary>
    private void UpdateWeb()
    {
      ObjectProxy proxy = this.Proxy;
      HtmlBuilder html = new HtmlBuilder(true);
      using (html.BeginHtml())
      {
        using (html.BeginHead())
        {
        }
        using (html.MultiSpan("body", new ValueTuple<string, string>("style", "font-family: sans-serif")))
        {
          if (proxy == null)
          {
            using (html.SingleSpan("p"))
              html.Append("No object is selected in the browser.");
          }
          else
          {
            using (html.SingleSpan("p"))
              html.Append("Name: " + proxy.Nomen.Name);
            using (html.SingleSpan("p"))
              html.Append("Info: " + proxy.Nomen.Info);
            // Parameter lists appear only when the object emitted by the proxy is a Component.
            // Each list appears only when it has entries, and each item reads "DisplayName - Name:
            // Info".
            if (proxy.Emit((ObjectProxy.EmitArguments) null) is Component instance)
            {
              if (instance.Parameters.InputCount > 0)
              {
                using (html.MultiSpan("p"))
                {
                  html.Append("List of inputs:");
                  using (html.MultiSpan("ol"))
                  {
                    for (int index = 0; index < instance.Parameters.InputCount; ++index)
                    {
                      IParameter parameter = instance.Parameters.Input(index);
                      using (html.SingleSpan("li"))
                      {
                        using (html.SingleSpan("strong"))
                          html.Append(parameter.DisplayName + " - " + parameter.Nomen.Name + ": ");
                        html.Append(parameter.Nomen.Info);
                      }
                    }
                  }
                }
              }
              if (instance.Parameters.OutputCount > 0)
              {
                using (html.MultiSpan("p"))
                {
                  html.Append("List of outputs:");
                  using (html.MultiSpan("ol"))
                  {
                    for (int index = 0; index < instance.Parameters.OutputCount; ++index)
                    {
                      IParameter parameter = instance.Parameters.Output(index);
                      using (html.SingleSpan("li"))
                      {
                        using (html.SingleSpan("strong"))
                          html.Append(parameter.DisplayName + " - " + parameter.Nomen.Name + ": ");
                        html.Append(parameter.Nomen.Info);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      this._web.LoadHtml(html.ToString());
    }

    private TextArea CreateTxt() => new TextArea() { Height = 100 };

    public ObjectProxy Proxy
    {
      get => this._proxy;
      set
      {
        // Setting the same proxy again skips the redraw and the HTML rebuild.
        if (value == this._proxy)
          return;
        this._proxy = value;
        this._index = string.Empty;
        // The index depends on the owning browser, so it is reset first and stays empty for a null
        // proxy or another kind of owner.
        if (value != null && this.Owner is ObjectBrowserForm owner)
          this._index = owner.ResolveIndex(value.Id);
        this._preview.Invalidate();
        this.UpdateWeb();
      }
    }
  }
}
