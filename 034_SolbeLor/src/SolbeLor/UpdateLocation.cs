/*
 * Serializable pairing of an update URL with a stability level; the parameterless constructor lets
 * serializers create instances.
 */
using System;

namespace SolbeLor
{
  [Serializable]
  public class UpdateLocation
  {
    public string Url { get; set; }
    public StabilityLevel StabilityLevel { get; set; }
    
    public UpdateLocation() { }

    public UpdateLocation(string url, StabilityLevel stabilityLevel)
    {
      Url = url;
      StabilityLevel = stabilityLevel;
    }
  }
}
