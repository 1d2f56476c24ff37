using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters.Standard;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

// ReSharper disable CommentTypo

namespace SurfaceComponents.Analysis
{
	/// <summary>
	/// Create a node-edge graph out of the control net of a surface.
	/// </summary>
	[IoId("00000000-928f-47dd-9fad-263937d4b0a2")]
	[Author("ComponentAuthor")]
	public sealed class SurfaceControlNet : Component
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SurfaceControlNet"/> class.
		/// </summary>
		public SurfaceControlNet() : base(new Nomen("Surface Control Net", "Create a node-edge graph out of the control net of a surface.", chapter: "Surface",
		                                            section: "Analysis", slot: 20, rank: Rank.Vital))
		{
		}

		/// <summary>
		/// Serialisation constructor, do not use.
		/// </summary>
		/// <param name="reader">The IO reader.</param>
		public SurfaceControlNet(IReader reader) : base(reader)
		{
		}

		/// <summary>
		/// Allows the component to add its inputs in a strongly-typed way.
		/// </summary>
		/// <param name="inputs">The input adder.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface("Surface", "Sf", "Surface for control-net extraction.");
		}

		/// <summary>
		/// Allows the component to add its outputs in a strongly-typed way.
		/// </summary>
		/// <param name="outputs">The output adder.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddGraph("Control Net", "Cn", "Graph representing the locations, weights and connections between the surface control points.");
		}

		/// <summary>
		/// Logic which is invoked when run.
		/// </summary>
		/// <param name="access">A wrapper for input- and output data access.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out object surface);

			// Only the out value matching the returned kind is used in each branch.
			switch (SurfaceBroker.CastOrConvert(surface, out Surface ns, out Brep b, out SubD sd))
			{
				case SurfaceLikeType.Surf:
					access.SetItem(0, ToGraph(ns));
					return;

				case SurfaceLikeType.Brep:
					access.SetItem(0, ToGraph(b));
					return;

				case SurfaceLikeType.SubD:
					access.SetItem(0, ToGraph(sd));
					return;

				default:
					// Reached when the input is none of the three supported kinds; no graph is
					// output.
					access.AddError($"The '{access.NameIn(0)}' input does not contain known data.",
					                $"Data of type '{Naming.Format(surface.GetType())}' is not a recognised kind of surface.");
					break;
			}
		}


		/// <summary>
		/// Convert a NURBS surface to a graph.
		/// </summary>
		/// <param name="surface">A surface object.</param>
		/// <returns>A graph that represents the surface topology and geometry.</returns>
		public static Graph ToGraph(Surface surface)
		{
			NurbsSurface ns = surface.ToNurbsSurface();
			int rows = ns.Points.CountU;
			// Columns follow U and rows follow V, so the grid is CountV by CountU, and a closed
			// direction wraps that edge into a loop.
			return Graph.CreateOrthogonal(ns.Points.CountV, rows, ns.IsClosed(0), ns.IsClosed(1),
			                              indices => {
				                              ns.Points.GetPoint(indices.Column, indices.Row, out Point3d result);
				                              return result;
			                              },
			                              indices => {
				                              var metaData = MetaData.Empty;
				                              metaData = metaData.Add("U", indices.Column);
				                              metaData = metaData.Add("V", indices.Row);
				                              double weight = ns.Points.GetWeight(indices.Column, indices.Row);
				                              // W is written only when the weight differs from 1,
				                              // so non-rational points carry only their U and V
				                              // indices.
				                              if (weight != 1.0)
					                              metaData = metaData.Add("W", weight);
				                              return metaData;
			                              }, null);
		}

		/// <summary>
		/// Convert a BREP to a graph.
		/// </summary>
		/// <param name="brep">A brep object.</param>
		/// <returns>A graph that represents the surface topology and geometry.</returns>
		public static Graph ToGraph(Brep brep)
		{
			var graphs = new List<Graph>();
			foreach (BrepFace face in brep.Faces)
			{
				// Each face becomes its own grid graph; faces with a null result are skipped
				// before merging.
				Graph graph = ToGraph(face);
				if (graph != null)
					graphs.Add(graph);
			}

			return Graph.Merge(graphs.ToArray());
		}

		/// <summary>
		/// Convert a subd to a graph
		/// </summary>
		/// <param name="subd">A subd object.</param>
		/// <returns>A graph that represents the surface topology and geometry.</returns>
		public static Graph ToGraph(SubD subd)
		{
			// The arrays are sized to the counts up front; the walk below fills them by position,
			// not by id.
			var nodes = new Node[subd.Vertices.Count];
			MetaData[] mNodes = new MetaData[subd.Vertices.Count];
			var edges = new Edge[subd.Edges.Count];
			MetaData[] mEdges = new MetaData[subd.Edges.Count];

			// Nodes
			SubDVertex v = subd.Vertices.First;
			int index = 0;
			var ids = new Dictionary<uint, int>();
			while (v != null)
			{
				// Vertex ids need not be 0..n-1, so this map turns the id an edge refers to into a
				// node index.
				ids.Add(v.Id, index);
				nodes[index] = new Node(v.ControlNetPoint, index);
				// The id is stored as a BigInteger, which holds any uint value without sign
				// trouble.
				mNodes[index] = MetaData.Empty.Add("Id", new BigInteger(v.Id));
				index++;
				v = v.Next;
			}

			// Edges
			index = 0;
			foreach (SubDEdge e in subd.Edges)
			{
				// Both end vertices must have been seen in the vertex walk above, or the lookup
				// throws.
				edges[index] = new Edge(ids[e.VertexFrom.Id], ids[e.VertexTo.Id]);
				mEdges[index] = MetaData.Empty.Add("Id", new BigInteger(e.Id));
				index++;
			}

			return new Graph(new Nodes(nodes, mNodes), new Edges(edges, mEdges));
		}
	}
}
