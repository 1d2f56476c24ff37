using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>
  /// A bar that shows which documentation project is active, in that project's
  /// colour. Clicking it switches to another project.
  ///
  /// Content is always written to the documentation authoring folder, and the
  /// active project is whichever project that folder belongs to. Switching
  /// projects moves the authoring folder to the selected project, so the editor
  /// follows.
  /// </summary>
  internal sealed class ProjectBar : Drawable
  {
    private const int BarHeight=24;
    private const int Inset=10;
    private const int ChevronSize=4;

    private Color? _colour;
    private bool _hovered;
    private string _text="";

    public ProjectBar()
    {
      Height=BarHeight;
      Cursor=Cursors.Pointer;
      // Called at construction so the bar has text before it is loaded; OnLoad calls it again to
      // catch changes in between.
      ShowActive();
    }

    /// <summary>A project has been selected. The documentation authoring folder now follows it.</summary>
    public event System.EventHandler ProjectSwitched;

    #region Lifetime

    protected override void OnLoad(System.EventArgs e)
    {
      base.OnLoad(e);
      Folders.DocumentationAuthoringFolderChanged+=ChangedHandler;
      // Either event can change which project is active or its name and colour, so both redraw the
      // bar.
      DocumentationProjects.Changed+=ChangedHandler;
      ShowActive();
    }

    protected override void OnUnLoad(System.EventArgs e)
    {
      Folders.DocumentationAuthoringFolderChanged-=ChangedHandler;
      DocumentationProjects.Changed-=ChangedHandler;
      base.OnUnLoad(e);
    }

    private void ChangedHandler(object sender,System.EventArgs e)
    {
      // A change event can arrive after disposal.
      if (!IsDisposed)
        ShowActive();
    }

    #endregion

    private void ShowActive()
    {
      DocumentationProject active=DocumentationProjects.Active;
      string folder=Folders.DocumentationAuthoringFolder;

      if (active!=null)
      {
        _colour=active.Colour;
        _text=string.IsNullOrWhiteSpace(active.Name) ? "Unnamed Project" : active.Name;
        ToolTip="Content is written to "+active.Folder+". Click to switch to another project.";
      }
      else if (!string.IsNullOrWhiteSpace(folder))
      {
        _colour=null;
        // A folder outside every project still shows what will be written to, only without a
        // project colour.
        _text=FolderPreviewForm.Display(folder);
        ToolTip="Content is written to "+folder+", which is not one of the documentation projects. Click to switch to a project.";
      }
      else
      {
        _colour=null;
        _text="No Project";
        ToolTip="No documentation project is active. Click to pick one.";
      }

      Invalidate();
    }

    #region Drawing

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g=e.Graphics;

      Color back=_colour ?? ProjectWell.WellColour;
      // Hovering moves the background 10% of the way towards its own contrast colour.
      if (_hovered)
        back=back.MoveTo(back.Contrast(1f),0.1f,true);

      g.Clear(back);

      Color text=back.Contrast(0.9f);

      //A chevron at the right, to show that this opens a menu.
      int chevron=Width-Inset-ChevronSize;

      RectangleF label=RectangleF.FromSides(Inset,0,chevron-Inset,Height);
      // The label is skipped when the bar is too narrow to leave room beside the chevron.
      if (label.Width>2)
        g.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal,FontStyle.Bold),text,_text,label,TextAlignment.Left);

      float centre=Height/2f;
      g.FillPolygon(text,new[]
      {
        new PointF(chevron-ChevronSize,centre-ChevronSize/2f),
        new PointF(chevron+ChevronSize,centre-ChevronSize/2f),
        new PointF(chevron,centre+ChevronSize/2f)
      });

      //A line along the top edge, to set the bar apart from what lies above it.
      g.FillRectangle(back.Contrast(0.2f),new RectangleF(0,0,Width,1));

      base.OnPaint(e);
    }

    #endregion

    #region Interaction

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
      _hovered=true;
      Invalidate();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      _hovered=false;
      Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (e.Buttons!=MouseButtons.Primary)
        return;

      e.Handled=true;
      ShowMenu();
    }

    /// <summary>
    /// Lays <paramref name="body"/> over the bar, flush at the top and full width.
    ///
    /// The bar reaches the edges of the window, so the dialog needs no margin of
    /// its own and the buttons - when there are any - take theirs from a strip
    /// underneath it.
    /// </summary>
    public static Control Layout(Control body,ProjectBar bar,Button ok=null,Button cancel=null)
    {
      StackLayout layout=new StackLayout
      {
        Orientation=Orientation.Vertical,
        HorizontalContentAlignment=HorizontalAlignment.Stretch,
        Items={new StackLayoutItem(body,expand:true)}
      };

      if (ok!=null || cancel!=null)
      {
        //On the Mac the default button goes last, on Windows and Linux it goes first.
        bool mac=global::Eto.Platform.Instance.IsMac;
        // These are the outer buttons after a spacer that pushes them right, so on the Mac OK
        // comes last and on Windows and Linux it comes first.
        Button primary=mac ? cancel : ok;
        Button secondary=mac ? ok : cancel;

        StackLayout strip=new StackLayout
        {
          Orientation=Orientation.Horizontal,
          Padding=new Padding(12,8),
          Spacing=8,
          VerticalContentAlignment=VerticalAlignment.Center,
          Items=
          {
            new StackLayoutItem(null,expand:true)
          }
        };
        if (primary!=null)
          strip.Items.Add(primary);
        if (secondary!=null)
          strip.Items.Add(secondary);

        // The button strip goes above the bar, so the bar is always the last row, along the bottom
        // edge.
        layout.Items.Add(strip);
      }

      layout.Items.Add(bar);
      return layout;
    }

    private void ShowMenu()
    {
      ContextMenu menu=new ContextMenu();
      DocumentationProject active=DocumentationProjects.Active;

      foreach (DocumentationProject project in DocumentationProjects.All)
      {
        ButtonMenuItem item=new ButtonMenuItem
        {
          Text=string.IsNullOrWhiteSpace(project.Name) ? project.Folder : project.Name,
          ToolTip=project.Folder,
          Image=Swatch(project.Colour,(object)project==(object)active)
        };
        // A copy for the lambda, so each item activates its own project.
        DocumentationProject target=project;
        item.Click+=(_,__)=>Activate(target);
        menu.Items.Add(item);
      }

      // A disabled placeholder keeps an empty menu from appearing as nothing at all.
      if (menu.Items.Count==0)
        menu.Items.Add(new ButtonMenuItem {Text="No documentation projects", Enabled=false});

      menu.Show(this,new PointF(0,Height));
    }

    private void Activate(DocumentationProject project)
    {
      // Choosing the active project does nothing and raises no ProjectSwitched.
      if (project.IsActive)
        return;

      string error;
      if (!DocumentationProjects.Activate(project,out error))
      {
        // On failure the error is shown and ProjectSwitched is not raised, so listeners only hear
        // of successful switches.
        MessageBox.Show(this,error,"Documentation Projects",MessageBoxButtons.OK,MessageBoxType.Error);
        return;
      }

      ProjectSwitched?.Invoke(this,System.EventArgs.Empty);
    }

    private static Bitmap Swatch(Color colour,bool ticked)
    {
      Bitmap image=new Bitmap(14,14,PixelFormat.Format32bppRgba);
      using (Graphics g=new Graphics(image))
      {
        g.AntiAlias=true;
        // The half-pixel offset and the 13-pixel size keep the outline crisp inside the 14-pixel
        // image.
        using (GraphicsPath path=new RectangleF(0.5f,0.5f,13,13).ToRoundedRectangle(3))
        {
          g.FillPath(colour,path);
          g.DrawPath(colour.Contrast(0.3f),path);
        }

        if (ticked)
        {
          using (Pen pen=new Pen(colour.Contrast(0.95f),1.8f))
            g.DrawLines(pen,new[] {new PointF(3.5f,7),new PointF(6,9.5f),new PointF(10.5f,4)});
        }
      }
      return image;
    }

    #endregion
  }
}
