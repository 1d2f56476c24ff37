/*
 * A 24-high drawable strip that tracks one document's solutions as a row of coloured, labelled
 * pills. Setting Document moves the started and stopped handlers from the old solution events to
 * the new ones and resets the record queue. Each start adds a record and each stop stamps the
 * matching record. Painting trims the queue to the latest 100 and lays the records out left to
 * right. Each record's Bounds is computed during drawing, and its label and colour are read from
 * the live solution state at each paint.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Canvas
{
  public sealed class SolutionTimeline : Drawable
  {
    private Doc.Document _doc;
    private readonly Queue<SolutionRecord> _records = new Queue<SolutionRecord>();

    public SolutionTimeline()
    {
      Paint += PaintHandler;
      Height = 24;
    }

    public Doc.Document Document
    {
      get => _doc;
      set
      {
        // Assigning the same document again does nothing, so handlers are never attached twice.
        if (ReferenceEquals(value, _doc)) return;

        if (_doc != null)
        {
          _doc.Solution.SolutionStarted -= SolutionStartedHandler;
          _doc.Solution.SolutionStopped -= SolutionStoppedHandler;
        }

        _doc = value;
        // Records from the previous document are dropped before the new document's current
        // solution is added.
        _records.Clear();
        if(_doc != null)
        {
          _doc.Solution.SolutionStarted += SolutionStartedHandler;
          _doc.Solution.SolutionStopped += SolutionStoppedHandler;

          var current = _doc.Solution.Current;
          if (current != null)
            _records.Enqueue(new SolutionRecord(current));
        }

        Invalidate();
      }
    }

    private void SolutionStartedHandler(object sender, Doc.SolutionEventArgs e)
    {
      var record = new SolutionRecord(e.Solution);
      _records.Enqueue(record);
      Invalidate();
    }

    private void SolutionStoppedHandler(object sender, Doc.SolutionEventArgs e)
    {
      // Only the first record whose solution id matches is stamped; other records are left alone.
      foreach (var record in _records)
      {
        if (record.Solution.Id == e.SolutionId)
        {
          record.Completed = DateTime.UtcNow;
          Invalidate();
          break;
        }
      }
    }

    private void PaintHandler(object sender, PaintEventArgs e)
    {
      // Trimming happens at paint time, so the queue can grow past 100 between repaints. The
      // oldest records are dropped first.
      while (_records.Count > 100)
        _records.Dequeue();

      e.Graphics.Clear(SystemColors.Control);
      float x = 2;
      foreach (var record in _records)
      {
        DrawRecord(e.Graphics, record, x);
        // Layout is cumulative. Each record's Bounds is set inside DrawRecord, and the next record
        // starts 2 units after it. For example, text 8 wide gives bounds from 2 to 22, so the next
        // record starts at 24.
        x = record.Bounds.Right + 2;
      }
    }

    private void DrawRecord(Graphics graphics, SolutionRecord record, float x)
    {
      var colour = record.Colour;
      var text = record.Text;

      var font = SystemFonts.Label();
      var textSize = font.MeasureString(text);
      // Width is the text width plus 12 of padding, and height fills the control minus a 2-unit
      // margin top and bottom.
      record.Bounds = new RectangleF(x, 2, textSize.Width + 12, ClientSize.Height - 4);

      using (var path = record.Bounds.ToRoundedRectangle(6f))
      {
        graphics.FillPath(colour, path);
        graphics.DrawCenteredText(record.Bounds.Center, font, colour.Contrast(0.8f), text);
      }
    }

    private sealed class SolutionRecord
    {
      public SolutionRecord(Doc.Solution solution)
      {
        Solution = solution;
        // Completed starts at construction time and is overwritten when the stop event arrives.
        Completed = DateTime.UtcNow;
      }

      public Doc.Solution Solution { get; }
      public DateTime Completed { get; set; }
      public RectangleF Bounds { get; set; }

      public string Text
      {
        get
        {
          // State is read from the live solution each time, so a record's label changes as the
          // solution progresses. Unlisted states show "?".
          switch (Solution.State)
          {
            case Doc.SolutionState.Required:
            case Doc.SolutionState.Starting:
              return "[]";
            case Doc.SolutionState.Cancelled:
              return "x";
            case Doc.SolutionState.Faulted:
              return "X";
            case Doc.SolutionState.Running:
              return "...";
            case Doc.SolutionState.Ending:
            case Doc.SolutionState.Completed:
              return "v";
            default:
              return "?";
          }
        }
      }

      public Color Colour
      {
        get
        {
          switch (Solution.State)
          {
            case Doc.SolutionState.Required:
            case Doc.SolutionState.Starting:
              return OpenColor.Gray2;
            case Doc.SolutionState.Cancelled:
              return OpenColor.Yellow6;
            case Doc.SolutionState.Faulted:
              return OpenColor.Red8;
            case Doc.SolutionState.Running:
              return OpenColor.Blue6;
            case Doc.SolutionState.Ending:
            case Doc.SolutionState.Completed:
              return OpenColor.Lime7;
            default:
              return OpenColor.Gray9;
          }
        }
      }
    }
  }
}
