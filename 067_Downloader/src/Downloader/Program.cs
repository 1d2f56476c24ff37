/*
 * Downloads the bytes at a source named on the command line and saves them to a local file,
 * reporting each step in colored console text. Main reads the arguments, pulls the whole response
 * into memory with WebClient, then writes it with File.WriteAllBytes. Any failure prints an error
 * and ends Main early. The output helpers can wait for a key press after writing; the SILENT
 * argument turns those waits off.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;

namespace Downloader
{
  class Program
  {
    static void Main(string[] args)
    {
      Console.BackgroundColor = ConsoleColor.Black;
      Console.ForegroundColor = ConsoleColor.White;

      // With no arguments, Main stops before parsing and always waits for a key, since SILENT
      // cannot have been given.
      if (args == null || args.Length == 0)
      {
        WriteError("Please don't run this application again.", true);
        return;
      }

      WriteMessage("Grasshopper(r) downloader utility", false);
      WriteMessage("This application will attempt to download data from a specific Uri and store it in a local file.", false);

      WriteComment("Copyright (c) 2013, Robert TelteRa & Associates");

      // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this prints 32 or 64.
      WriteComment("This application is running in " + (IntPtr.Size * 8).ToString() + "-bit mode.");

      System.Console.WriteLine();
      System.Console.WriteLine();

      string sourceName = null;
      string targetName = null;
      bool pause = true;

      // SILENT may appear anywhere and in any case. Of the other non-blank arguments, the first
      // becomes the source and each later one overwrites the target, so "a b c" gives source a and
      // target c.
      foreach (string arg in args)
      {
        if (string.IsNullOrWhiteSpace(arg))
          continue;

        if (arg.Equals("SILENT", StringComparison.OrdinalIgnoreCase))
        {
          pause = false;
          continue;
        }

        if (sourceName == null)
        {
          sourceName = arg;
          continue;
        }

        targetName = arg;
      }

      if (sourceName == null)
      {
        WriteError("The source argument was not correctly specified.", pause);
        return;
      }
      if (targetName == null)
      {
        WriteError("The target argument was not correctly specified.", pause);
        return;
      }
      
      WriteMessage("Source: " + sourceName, false);
      WriteMessage("Target: " + targetName, false);
      System.Console.WriteLine();

      byte[] data = null;
      // Download the data.
      try
      {
        WriteMessage("Attempting to download remote data...", false);

        WebClient web = new WebClient();
        // The whole response is held in memory before anything is written, so a failed download
        // never touches the target file.
        data = web.DownloadData(sourceName);
      }
      catch (Exception ex)
      {
        WriteError("An error occured during data downloading", pause, ex);
        return;
      }

      if (data == null)
      {
        WriteError("Source data could not be downloaded.", pause);
        return;
      }
      // Sizes use 1024-based units; for example, 1572864 bytes prints as 1536.0KB and 1.5MB.
      WriteMessage(string.Format("Downloaded {0} bytes ({1:0.0}KB, {2:0.0}MB)", data.Length, (double)data.Length / 1024.0, (double)data.Length / (1024.0 * 1024.0)), false);

      try
      {
        WriteMessage("Attempting to write local data...", false);

        File.WriteAllBytes(targetName, data);

        // Passing pause here makes a successful run wait for a key unless SILENT was given.
        WriteMessage("Write successful", pause);
      }
      catch (Exception ex)
      {
        WriteError("An error occured during local writing", pause, ex);
        return;
      }
    }

    static void WriteComment(string message)
    {
      // The previous foreground color is saved and restored afterwards, so the caller's color is
      // unchanged.
      ConsoleColor cc = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.Gray;
      Console.WriteLine(message);
      Console.ForegroundColor = cc;
    }
    static void WriteMessage(string message, bool pause)
    {
      ConsoleColor cc = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.White;
      Console.WriteLine(message);

      // The prompt is always printed in white, whatever color the message used.
      if (pause)
      {
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine("Press any key to continue");
        Console.ReadKey(true);
      }

      Console.ForegroundColor = cc;
    }
    static void WriteWarning(string message, bool pause)
    {
      ConsoleColor cc = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.Yellow;
      Console.WriteLine(message);

      if (pause)
      {
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine("Press any key to continue");
        Console.ReadKey(true);
      }

      Console.ForegroundColor = cc;
    }
    static void WriteError(string message, bool pause)
    {
      WriteError(message, pause, null);
    }
    /// <summary>
    /// Prints the type and message of each exception in the InnerException chain, outermost first.
    /// Unlike the other writers, it does not restore the previous foreground color.
    /// </summary>
    static void WriteError(string message, bool pause, Exception ex)
    {
      Console.ForegroundColor = ConsoleColor.Red;
      Console.WriteLine(message);

      while (ex != null)
      {
        Console.WriteLine(" T:" + ex.GetType().Name);
        Console.WriteLine(" M:" + ex.Message);
        ex = ex.InnerException;
      }

      if (pause)
      {
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine();
        Console.WriteLine("Press any key to exit");
        Console.ReadKey(true);
      }
    }
  }
}
