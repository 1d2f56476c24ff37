/*
 * Lets the GH_IO and GrasshopperIO assemblies load from the folders of their Grasshopper plug-ins
 * when normal probing fails. EnsureIOResolver hooks the resolve handler once. It must run before
 * code using those assemblies' types first executes, because the event fires only on a failed
 * load.
 */
using Rhino.PlugIns;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Rhino;
using Rhino.Runtime;

namespace RhinoGreet.Models
{
	internal static class Grasshoppers
	{
		public static Guid Grasshopper1Guid = new Guid("B45A29B1-4343-4035-989E-044E8580D9CF");
		public static Guid Grasshopper2Guid = new Guid("8307876d-a461-4daa-bb77-eb3715925513");

		private static int s_resolverHooked = 0;

		/// <summary>
		/// Resolves GH_IO.dll (Grasshopper 1.0) and GrasshopperIO.dll (Grasshopper 2) from the
		/// folders of their plug-ins.
		/// </summary>
		public static void EnsureIOResolver()
		{
			// CompareExchange flips 0 to 1 atomically, so concurrent callers still attach exactly
			// one handler.
			if (Interlocked.CompareExchange(ref s_resolverHooked, 1, 0) != 0)
			{
				return;
			}
			AppDomain.CurrentDomain.AssemblyResolve += OnResolveGhSidecar;
		}

		private static Assembly? OnResolveGhSidecar(object? sender, ResolveEventArgs args)
		{
			string name = new AssemblyName(args.Name).Name ?? string.Empty;
			Guid target = name switch
			{
				"GH_IO" => Grasshopper1Guid,
				"GrasshopperIO" => Grasshopper2Guid,
				_ => Guid.Empty
			};
			if (target == Guid.Empty)
			{
				return null;
			}
			try
			{
				string? bundlePath = PlugIn.PathFromId(target);
				if (string.IsNullOrEmpty(bundlePath))
				{
					return null;
				}
				// On macOS the plug-in path is the folder itself; elsewhere it is the plug-in file.
				string? baseDir = HostUtils.RunningOnOSX ? bundlePath : Path.GetDirectoryName(bundlePath);
				if (baseDir is null)
				{
					return null;
				}
				// Example: a request for "GH_IO, Version=…" maps to the Grasshopper 1 plug-in and
				// yields GH_IO.dll beside that plug-in; unrelated assemblies return null at once.
				string candidate = Path.Combine(baseDir, name + ".dll");
				return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
			}
			catch
			{
				return null;
			}
		}
	}
}
