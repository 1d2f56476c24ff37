/*
 * Implements Rhino's Windows dialog helpers. It shows a multi-select list box by calling the
 * RhinoScript plug-in object through reflection. It turns window objects into native handles,
 * optionally falling back to the main Rhino window. It shows a native RDK color picker.
 * ShowColorDialog finds its parent window through the registered dialog service's
 * ObjectToWindowHandle, so that service must already be set.
 */
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;

namespace RhinoWindows.Forms
{
  class DialogServices : IDialogService
  {
    public string[] ShowMultiListBox(string title, string message, IList<string> items, IList<string> defaults = null)
    {
      // A null or empty item list returns null before the RhinoScript plug-in is looked up.
      if (items == null || items.Count < 1)
      {
        return null;
      }
      var interpreterObject = Rhino.RhinoApp.GetPlugInObject("RhinoScript");
      // If the RhinoScript plug-in object is unavailable, the method falls through and returns
      // null.
      if (interpreterObject != null)
      {
        var t = items.Count;
        string[] strings = new string[t];
        for (int i = 0; i < t; i++)
        {
          var item = items[i];
          // Null items become empty strings, so the array passed to the script has no null
          // entries.
          if (null == item)
          {
            strings[i] = string.Empty;
            continue;
          }

          strings[i] = item.ToString();
        }

        string[] del;
        if (defaults == null)
        {
          del = null;
        }
        else
        {
          del = new string[defaults.Count];
          defaults.CopyTo(del, 0);
          for (int i = 0; i < defaults.Count; i++)
          {
            // Null or empty defaults are replaced by a single space, so defaults {"A", ""} become
            // {"A", " "}.
            if (string.IsNullOrEmpty(del[i]))
            {
              del[i] = " ";
            }
          }
        }

        if (string.IsNullOrEmpty(title))
        {
          title = "Rhino";
        }

        if (string.IsNullOrEmpty(message))
        {
          message = "Items";
        }

        // The arguments go to the script's MultiListBox member in this order: items, message,
        // title, defaults.
        var parametersArray = new object[] { strings, message, title, del };
        var bindingFlags = System.Reflection.BindingFlags.InvokeMethod;
        var resultObject = interpreterObject.GetType().InvokeMember("MultiListBox", bindingFlags, null, interpreterObject, parametersArray);
        var resultArray = resultObject as object[];
        // Any result that is not an object array ends at the final return null.
        if (resultArray != null)
        {
          string[] answerStrings = new string[resultArray.Length];
          for (int i = 0; i < answerStrings.Length; i++)
          {
            var value = resultArray[i];
            // Null entries in the script's result stay null in the returned array.
            if (value != null)
            {
              answerStrings[i] = value.ToString();
            }
          }
          return answerStrings;
        }

      }

      return null;
    }

    public object WrapAsIWin32Window(System.IntPtr handle)
    {
      // A zero handle yields null instead of a wrapper.
      if (handle != System.IntPtr.Zero)
      {
        return new WinWrapper(handle);
      }

      return null;
    }

    public IntPtr ObjectToWindowHandle(object value, bool useMainRhinoWindowWhenNull)
    {
      if (value == null)
      {
        if (useMainRhinoWindowWhenNull)
        {
          return Rhino.RhinoApp.MainWindowHandle();
        }
        return IntPtr.Zero;
      }

      var window = WindowsInterop.ObjectAsIWin32Window(value);
      // The main-window fallback applies when the value cannot be converted or its handle is zero.
      // Without the fallback, a converted window with a zero handle returns IntPtr.Zero.
      if ((window == null || window.Handle == IntPtr.Zero) && useMainRhinoWindowWhenNull)
      {
        return Rhino.RhinoApp.MainWindowHandle();
      }

      if (window == null)
      {
        return IntPtr.Zero;
      }

      return window.Handle;      
    }

    public bool ShowColorDialog(object parent, ref Rhino.Display.Color4f color, bool allowAlpha, Rhino.UI.Dialogs.OnColorChangedEvent colorCallback)
    {
      var hwnd = Rhino.UI.Dialogs.Service.ObjectToWindowHandle(parent, true);
      Rhino.Display.Color4f resultColor = Rhino.Display.Color4f.Empty;
      var rc = UnsafeNativeMethods.Rdk_Globals_ShowColorPickerEx(hwnd, color, allowAlpha, ref resultColor, IntPtr.Zero, colorCallback);
      // Only a native return of 1 counts as acceptance; in any other case the caller's color is
      // left unchanged.
      bool rval = (1 == rc);
      if (rval)
        color = resultColor;
      return rval;
    }
  }
}
