/*
 * Pairs an installer path with its version for serialization; ToString formats both for logs and
 * needs Version to be set.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace SolbeLor
{
  [DataContract]
  public class ProductUpdate
  {
    [DataMember]
    public string InstallerPath { get; set; }

    [DataMember]
    public Version Version { get; set; }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append("Version='").Append(Version.ToString()).Append("', ");
      sb.Append("InstallerPath='").Append(InstallerPath).Append("'");

      return sb.ToString();
    }
  }
}
