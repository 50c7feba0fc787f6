using System.Collections.Generic;
using System.Linq;

namespace Core.Types.Graphs
{
	/// <summary>
	/// A directed graph: nodes holding values, and weighted edges from a node to other nodes (for goods: a good's
	/// node has an edge to each ingredient's node, weighted by the amount needed).
	/// </summary>
	public class Graph<TValue, TEdge>
	{
		/// <summary>
		/// An edge to a destination node, with its weight.
		/// </summary>
		public class Edge
		{
			public Edge(TEdge weight, Node destination)
			{
				Weight = weight;
				Destination = destination;
			}

			public TEdge Weight { get; private set; }

			public Node Destination { get; private set; }
		}

		/// <summary>
		/// A node: its value and its outgoing edges.
		/// </summary>
		public class Node
		{
			private readonly List<Edge> edges = new List<Edge>();

			public Node(TValue value)
			{
				Value = value;
			}

			public TValue Value { get; private set; }

			public IList<Edge> Edges
			{
				get { return edges; }
			}

			public IEnumerable<Node> Destinations
			{
				get { return edges.Select(edge => edge.Destination); }
			}

			/// <summary>
			/// Adds an edge from this node to destination.
			/// </summary>
			public Edge Add(TEdge weight, Node destination)
			{
				Edge edge = new Edge(weight, destination);
				edges.Add(edge);
				return edge;
			}

			public override string ToString()
			{
				return "Node(" + Value + ")";
			}
		}

		private readonly List<Node> nodes = new List<Node>();

		/// <summary>
		/// The nodes, in the order they were added; removing one here takes it out of the graph (edges to it stay).
		/// </summary>
		public ICollection<Node> Nodes
		{
			get { return nodes; }
		}

		public IEnumerable<TValue> Values
		{
			get { return nodes.Select(node => node.Value); }
		}

		/// <summary>
		/// Adds a node holding value, with no edges.
		/// </summary>
		public Node Add(TValue value)
		{
			Node node = new Node(value);
			nodes.Add(node);
			return node;
		}
	}
}
