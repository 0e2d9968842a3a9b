/*
 * Holds a graph of quest nodes loaded through data contract serialization and runs it through a
 * node processor. After deserialization, each node's stored in and out IDs are resolved to node
 * references; Init then either starts from nodes of type startNode or restores the node states and
 * current node list saved by GetState. Lookups and ForeachNode also descend into subquest nodes'
 * own quest systems.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using pellavel;

namespace rpg.questsystem
{
	[DataContract]
	public class QuestSystem
	{
		public class Callbacks
		{
			public game.GameMode gameMode;
			public Func<string,QuestSystem> loadQuestCallback;
			public Func<string,string> getVariable;
			public Func<string,int> getItemAmount;
			public Func<string,string> getSMState;
			public Func<string,string,bool> inTrigger;
			public Func<string,bool> isAlive;
			public Func<string,bool> isInteracted;
		}
		Callbacks m_callbacks;

		[DataMember] Node[] m_nodes = new Node[0];
		public Node[] nodes { get { return m_nodes; } }

		NodeProcessor m_nodeProcessor = new NodeProcessor();

		public int currentNodeCount { get { return m_nodeProcessor.m_currentNodes.Count; } }

		public QuestSystem()
		{}


		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			foreach( Node n in m_nodes )
			{
				// An ID with no matching node resolves to null, since GetNode returns null when
				// nothing matches.
				for( int i = 0 ; i < n.@in.Length ; ++i )
				{
					Node node = GetNode(n.@in[i]);
					n.SetIn(i,node);
				}
				for( int i = 0 ; i < n.@out.Length ; ++i )
				{
					Node node = GetNode(n.@out[i]);
					n.SetOut(i,node);
				}
			}
		}


		public QuestSystemState GetState()
		{
			QuestSystemState state = new QuestSystemState();
			state.nodeStates = new Dictionary<string, NodeState>(m_nodes.Length);
			foreach( Node n in m_nodes )
				state.nodeStates[n.nodeID] = n.GetState();

			// Current nodes are saved by ID in processor order, which Init restores.
			var currentNodes = new List<string>(m_nodeProcessor.m_currentNodes.Count);
			m_nodeProcessor.m_currentNodes.ForEach(node=>{ currentNodes.Add(node.nodeID); });
			state.currentNodes = currentNodes.ToArray();
			return state;
		}


		public void Init( QuestSystemState state, Callbacks callbacks, string path = null )
		{
			//start new
			if( state == null )
			{
				m_nodeProcessor.m_currentNodes.Clear();

				m_nodes.ForEach(node=>
				{
					node.Init(null,callbacks,path);
					if( node.nodeType == "startNode" )
						m_nodeProcessor.m_currentNodes.Add(node);
				});
			}

			//from state
			else
			{
				foreach( Node node in m_nodes )
				{
					NodeState nodeState;
					// A node missing from the saved state gets a null state, the same call as
					// starting fresh.
					state.nodeStates.TryGetValue(node.nodeID, out nodeState);
					node.Init( nodeState, callbacks, path );
				}

				// Shared counter passed by reference to every AddCurrentNode call; saved IDs that
				// no longer match a node are skipped.
				int index = 0;
				foreach( string nodeID in state.currentNodes )
				{
					Node node = GetNode(nodeID);
					if( node != null )
						m_nodeProcessor.AddCurrentNode(node, ref index);
				}
			}
		}
		

		public void Update( float dt )
		{
			m_nodeProcessor.Update(dt);
		}


		public Node GetNode(string id)
		{
			return Array.Find(m_nodes, n=>{ return (n.nodeID==id); });
		}

		public Node GetNodeInChildren(string id)
		{
			// Depth-first: a node's subquest is searched before the next node of this level.
			foreach( Node n in m_nodes )
			{
				if( n.nodeID==id )
					return n;

				var subquest = n as SubquestNode;
				if( subquest == null || subquest.questSystem == null )
					continue;

				Node m = subquest.questSystem.GetNodeInChildren(id);
				if( m != null )
					return m;
			}

			return null;
		}
		

		public void ForeachNode( Action<Node> pred )
		{
			foreach( Node n in m_nodes )
			{
				// Visits each node before its subquest's nodes, recursively.
				pred(n);

				var subquest = n as SubquestNode;
				if( subquest != null && subquest.questSystem != null )
					subquest.questSystem.ForeachNode(pred);
			}
		}

		public void ForeachNode<NodeType>( Action<NodeType> pred ) where NodeType : Node
		{
			ForeachNode(n=>{ if(n is NodeType) pred(n as NodeType); });
		}
	}
}
