using System;
using System.Threading.Tasks;

namespace RhinoCodePlatform.PriviZa.Projects;

/// <summary>
/// A package server that takes the built yak packages of a project.
/// </summary>
public interface IPriviZaYakServer
{
  Task Push(string yakFile, IProgress<float> progress);
}
