/*
 * Base Rhino viewport control for a widget that edits a ScalarWidgetComponent's value. It keeps
 * hover and drag flags and picks the colour that subclasses draw with.
 */
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace XformComponents.Widget
{
  class ComponentUiObject : UserInterfaceControl
  {
    ScalarWidgetComponent _component;

    bool _mouseOver = false;
    bool _dragging = false;

    public ScalarWidgetComponent Component { get { return _component; } private set { _component = value; } }
    public bool MouseOver
    {
      get { return _mouseOver; }
      set
      {
        if (value != _mouseOver)
        {
          _mouseOver = value;
          // The view is redrawn only when the hover state actually changes, so repeated mouse
          // moves over the same state cause no extra redraws.
          Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
        }
      }
    }

    public bool Dragging { get { return _dragging; } set { _dragging = value; } }

    /// <summary>
    /// The control gets a fixed 2048 by 2048 area at the origin. Subclasses do their own hit
    /// testing against widget geometry in OnMouseMove.
    /// </summary>
    public ComponentUiObject( ScalarWidgetComponent widgetComponent) : base( System.Drawing.Point.Empty, new System.Drawing.Size(2048,2048) )
    {
      Component = widgetComponent;
    }


    public System.Drawing.Color DrawColor
    {

      get
      {
        // Hover or drag feedback takes priority over the selection colour.
        if (_mouseOver || _dragging)
        {
          return Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor;
        }
        else
        {
          var doc = Component.ActiveDocument;
          if (Component.Attributes.Selected)
          {
            // Without an active Grasshopper document the fallback colours are green when selected
            // and red otherwise.
            if (doc is null) return System.Drawing.Color.Green;
            return doc.PreviewColourSelected;
          }
          else
          {
            if (doc is null) return System.Drawing.Color.Red;
            return doc.PreviewColour;
          }
        }
      }
    }
  }
}
