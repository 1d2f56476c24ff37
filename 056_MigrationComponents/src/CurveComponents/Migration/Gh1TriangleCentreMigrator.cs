/*
 * Migrates Grasshopper 1 triangle-centre components to a Triangle3Points built from the three
 * corners, always inside a wrapper. For each wired output, a TriangleProperty is added and fed
 * from the triangle; its second input is fixed to the code paired with that output, and it takes
 * over that output. Unwired outputs get no component at all.
 */
using CurveComponents.Polygons;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using GrasshopperIO;
using System;
using System.Collections.Generic;

namespace CurveComponents.Migration
{
  internal sealed class Gh1TriangleCentreMigrator : IMigrateComponent
  {
    /// <summary>
    /// properties[i] is the code for Grasshopper 1 output i, in order.
    /// </summary>
    private readonly int[] properties;

    internal Gh1TriangleCentreMigrator(string gh1Id, params int[] properties)
    {
      Grasshopper1Id = new Guid(gh1Id);
      this.properties = properties;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 3)
      {
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have three corner points.");
      }

      Triangle3Points triangle = new Triangle3Points();
      component.TransferInputs(triangle, (0, 0), (1, 1), (2, 2));

      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("triangle", triangle);
      // index starts at 0 and grows by 45 only when a property is added; with outputs 0 and 2
      // wired, property0 gets 0 and property2 gets 45.
      int index = 0;
      // The loop stops at the shorter of the code list and the output count, so any extra codes or
      // extra outputs are ignored.
      for (int i = 0; i < properties.Length && i < component.OutputCount; i++)
      {
        if (component.Output(i).TargetCount == 0)
        {
          continue;
        }
        TriangleProperty property = new TriangleProperty();
        // The code becomes the stored value of the property's second input, which selects what
        // that instance reports.
        IGH_Param.SetPersistent(property.Parameters.Input(1), properties[i]);
        component.TransferOutputs(property, (i, 0));
        // The name uses i rather than index, so it stays unique and matches the output number.
        string name = $"property{i}";
        wrapper.Add(name, property);
        wrapper.Connect("triangle[0]", name + "[0]", index, true);
        index += 45;
      }

      return wrapper;
    }
  }

  public sealed class Gh1TriangleCentreMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      // Each row pairs a Grasshopper 1 id with four codes, one for each of its outputs in order.
      yield return new Gh1TriangleCentreMigrator("21d0767c-5340-4087-aa09-398d0e706908", 93, 80, 81, 82);
      yield return new Gh1TriangleCentreMigrator("c3342ea2-e181-46aa-a9b9-e438ccbfb831", 92, 70, 71, 72);
      yield return new Gh1TriangleCentreMigrator("36dd5551-b6bd-4246-bd2f-1fd91eb2f02d", 91, 52, 50, 51);
      yield return new Gh1TriangleCentreMigrator("afbcbad4-2a2a-4954-8040-d999e316d2bd", 90, 62, 60, 61);
    }
  }
}
