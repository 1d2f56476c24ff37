/*
 * Helpers for document objects: collect messages and instance ids from each object's EntireFamily,
 * copy an object through a byte-array round trip, order objects by vertical position, and scroll
 * nested scrollers only when the offset really changes.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.UI.Canvas;
using MathNet.Numerics;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Extensions
{
  public static class DocumentObjectExtensionMethods
  {
    /// <summary>
    /// Lazily yields, for each family member, an error message built from its fault exception, then
    /// the messages stored in its data.
    /// </summary>
    public static IEnumerable<Message> IterateOverAllMessages(this IDocumentObject obj)
    {
      foreach (var member in obj.EntireFamily)
      {
        if (member.State?.FaultException is Exception exception)
        {
          string title = "Process Error";
          string message = exception.Message;
          if (string.IsNullOrWhiteSpace(message))
            message = "No details are known regarding this failure.";
          else
          {
            // A blank exception message keeps the generic title; otherwise the title is chosen
            // from the exception type, with the first matching check winning.
            if (exception is MessageException alert) title = alert.Text;
            else if (exception is EntryPointNotFoundException ep && ep.ExtractRhinoVersion(out int major, out int minor)) title = $"Rhino {major}.{minor} Required";
            else if (exception is NullReferenceException) title = "Null Reference Bug";
            else if (exception is IndexOutOfRangeException) title = "Indexing Bug";
            else if (exception is DivideByZeroException) title = "Division By Zero";
          }
          yield return Message.Error(title, message);
        }
        if (member.State?.Data?.Messages is Messages list)
        {
          for (int m = 0; m < list.Count; ++m)
            yield return list[m];
        }
      }
    }

    /// <summary>
    /// Copies an object by storing it and reading it back; null when it cannot be read back.
    /// </summary>
    public static T Duplicate<T>(this T obj) where T : class, IDocumentObject, GrasshopperIO.IStorable
    {
      try
      {
        // Any exception, whether from writing or from reading, is caught, so a failed write also
        // yields null.
        return GrasshopperIO.IO.ReadStorableFromByteArray<T>(GrasshopperIO.IO.WriteStorableToByteArray(obj));
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Yields lazily and does not remove duplicates; AllInstanceIds gathers the same ids into a
    /// set.
    /// </summary>
    public static IEnumerable<Guid> IterateOverAllInstanceIds(this IEnumerable<IDocumentObject> objects)
    {
      foreach (var obj in objects)
      {
        foreach (var member in obj.EntireFamily)
          yield return member.InstanceId;
      }
    }

    public static HashSet<Guid> AllInstanceIds(this IEnumerable<IDocumentObject> objects)
    {
      var set = new HashSet<Guid>();
      foreach (var obj in objects)
      {
        foreach (var member in obj.EntireFamily)
          set.Add(member.InstanceId);
      }
      return set;
    }

    /// <summary>
    /// Orders ascending by the vertical middle of each object's bounds; Sort does not keep the
    /// order of objects with equal middles.
    /// </summary>
    public static void SortTopToBottom<T>(this List<T> list) where T : IDocumentObject
    {
      list.Sort((a, b) =>
      {
        float ay = a.Attributes.Bounds.MiddleY;
        return ay.CompareTo(b.Attributes.Bounds.MiddleY);
      });
    }
    public static void SortTopToBottom<T>(this T[] array) where T : IDocumentObject
    {
      Array.Sort(array, (a, b) =>
      {
        float ay = a.Attributes.Bounds.MiddleY;
        return ay.CompareTo(b.Attributes.Bounds.MiddleY);
      });
    }

    /// <summary>
    /// Returns true only when the offset was actually changed; a NaN current offset or content no
    /// wider than the frame leaves it untouched.
    /// </summary>
    public static bool SmartScrollX(this INestedScroller scroller, float xOffset)
    {
      float alpha = scroller.ScrollOffsetX;
      if (float.IsNaN(alpha)) return false;

      float max = scroller.ScrollContent.Width - scroller.ScrollFrame.Width;
      if (max <= 0) return false;
      xOffset = xOffset.Clip(0, max);

      // Offsets within 16 representable floats of each other count as equal, so tiny rounding
      // differences cause no reassignment.
      if (alpha.AlmostEqualNumbersBetween(xOffset, 16)) return false;
      scroller.ScrollOffsetX = xOffset;
      return true;
    }
    public static bool SmartScrollY(this INestedScroller scroller, float yOffset)
    {
      float alpha = scroller.ScrollOffsetY;
      if (float.IsNaN(alpha)) return false;

      float max = scroller.ScrollContent.Height - scroller.ScrollFrame.Height;
      if (max <= 0) return false;
      yOffset = yOffset.Clip(0, max);

      if (alpha.AlmostEqualNumbersBetween(yOffset, 16)) return false;
      scroller.ScrollOffsetY = yOffset;
      return true;
    }
  }
}
