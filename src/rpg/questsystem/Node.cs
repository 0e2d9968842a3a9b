/*
 * Base class for quest graph nodes. Each node holds fixed-size arrays of input and output
 * neighbours, filled through SetIn and SetOut. Before serialization these arrays are flattened
 * into the node-ID arrays @in and @out. The public Enter, Update and Leave wrap virtual hooks that
 * subclasses override. A node finishes by calling PassNode, which records the chosen output
 * indices in nextNodes, marks the node passed, and makes later Updates return true without calling
 * OnUpdate. passed and nextNodes round-trip through NodeState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using pellavel.utils;

namespace rpg.questsystem
{
	/// <summary>
	/// Saved progress of one node: whether it has passed and which output indices it chose.
	/// </summary>
	[DataContract]
	public class NodeState
	{
		[DataMember]
		public bool passed { get; set; }

		[DataMember]
		public int[] next { get; set; }
	}

	[DataContract]
	public abstract class Node
	{
		public abstract string nodeType { get; }

		/// <summary>
		/// Set by PassNode and cleared by Enter. While it is set, Update reports the node as
		/// finished and skips OnUpdate.
		/// </summary>
		private bool m_leaveOnUpdate;

		private static readonly Node[] NO_NODES = new Node[0];
		private Node[] m_inNodes = NO_NODES;
		private Node[] m_outNodes = NO_NODES;

		/// <summary>
		/// The arrays are sized once here. SetIn and SetOut ignore any index outside these sizes.
		/// </summary>
		protected Node(int inputCount, int outputCount)
		{
			m_inNodes = new Node[inputCount];
			m_outNodes = new Node[outputCount];
		}

		[DataMember]
		public string nodeID { get; private set; }

		[DataMember]
		public string[] @in { get; private set; }

		[DataMember]
		public string[] @out { get; private set; }

		public bool passed { get; private set; }

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			// Empty slots stay null in the ID arrays, so each position still matches its port
			// index.
			@in = GetNodes(m_inNodes);
			@out = GetNodes(m_outNodes);
		}

		[OnDeserialized]
		private void _OnDeserialized(StreamingContext context)
		{
			OnDeserialized();
		}

		protected QuestSystem.Callbacks callbacks { get; private set; }

		protected string path { get; private set; }

		public Node[] inNodes { get { return m_inNodes; } }

		public Node[] outNodes { get { return m_outNodes; } }

		public int[] nextNodes { get; set; }

		public bool terminal
		{
			get
			{
				// True when the node has no outputs or every output slot is empty.
				return m_outNodes.Length == 0 || System.Array.Find(m_outNodes, n => n != null) == null;
			}
		}

		public T GetInNode<T>(int index) where T : Node
		{
			// Returns null for an out-of-range index or for a node of another type, instead of
			// throwing.
			return index >= 0 && index < m_inNodes.Length ? m_inNodes[index] as T : null;
		}

		public T GetOutNode<T>(int index) where T : Node
		{
			return index >= 0 && index < m_outNodes.Length ? m_outNodes[index] as T : null;
		}

		public bool Enter()
		{
			// Clears the finished flag, so a node that passed earlier runs its updates again until
			// it passes anew.
			m_leaveOnUpdate = false;
			return OnEnter();
		}

		public bool Update(float dt)
		{
			if (m_leaveOnUpdate)
				return true;
			
			return OnUpdate(dt);
		}

		public void Leave()
		{
			OnLeave();
		}

		public NodeState GetState()
		{
			NodeState state = null;
			GetState(ref state);
			return state;
		}

		/// <summary>
		/// Restores passed and nextNodes before OnInit so that subclasses can read them. A null
		/// state keeps the defaults.
		/// </summary>
		public virtual void Init(NodeState state, QuestSystem.Callbacks callbacks, string path)
		{
			this.callbacks = callbacks;
			this.path = path;

			if (state != null)
			{
				passed = state.passed;
				nextNodes = state.next;
			}

			OnInit(state);
		}

		/// <summary>
		/// Subclasses may replace state with a derived type. This version creates a state only when
		/// none is given.
		/// </summary>
		protected virtual void GetState(ref NodeState state)
		{
			if (state == null) state = new NodeState();
			state.passed = passed;
			state.next = nextNodes;
		}

		/// <summary>
		/// If the node has passed before, it reuses the stored nextNodes when they list exactly the
		/// indices of the non-null outputs, in order. Otherwise it picks all non-null outputs. For
		/// example, outputs [A, null, B] give {0, 2}.
		/// </summary>
		protected void PassNode()
		{
			if (passed)
			{
				var same = true;
				var j = 0;

				for (int i = 0; i < m_outNodes.Length; ++i)
				{
					if (m_outNodes[i] == null)
						continue;

					// The lists differ as soon as a stored index does not match the next non-null
					// output, or the stored list runs out.
					if (j >= nextNodes.Length || nextNodes[j] != i)
					{
						same = false;
						break;
					}

					++j;
				}

				// A stored list that is longer than the set of connected outputs also counts as
				// different.
				if (same && nextNodes != null && j != nextNodes.Length)
					same = false;

				if (same)
				{
					PassNode(nextNodes);
					return;
				}
			}

			var newNodes = new List<int>(m_outNodes.Length);

			for (int i = 0; i < m_outNodes.Length; ++i)
			{
				if (m_outNodes[i] != null)
					newNodes.Add(i);
			}

			PassNode(newNodes.ToArray());
		}

		/// <summary>
		/// Lets a node choose specific outputs directly. An empty array records no output at all.
		/// </summary>
		protected void PassNode(int[] _nextNodes)
		{
			passed = true;
			m_leaveOnUpdate = true;
			nextNodes = _nextNodes;
		}

		protected string MakePath(string subpath)
		{
			// Builds a path for subpath under this node's path, using '.' as the separator.
			return Path.MakePath(path, subpath, '.');
		}

		protected virtual void OnDeserialized() { }
		protected virtual void OnInit(NodeState state) { }
		protected virtual bool OnEnter() { return true; }
		protected virtual bool OnUpdate(float dt) { return false; }
		protected virtual void OnLeave() { }

		public void SetIn(int index, Node node)
		{
			if (index < 0 || index >= m_inNodes.Length)
				return;
			m_inNodes[index] = node;
		}

		public void SetOut(int index, Node node)
		{
			if (index < 0 || index >= m_outNodes.Length)
				return;
			m_outNodes[index] = node;
		}

		/// <summary>
		/// Maps each node to its ID and keeps null where a slot is empty.
		/// </summary>
		private string[] GetNodes(Node[] nodes)
		{
			var res = new string[nodes.Length];

			for (int i = 0; i < res.Length; ++i)
			{
				if (nodes[i] != null)
					res[i] = nodes[i].nodeID;
			}

			return res;
		}
	}
}
