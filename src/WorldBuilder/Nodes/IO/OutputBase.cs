/*
 * Base for node output connectors: it stores the output's own Guid, its owner node, the Guid of
 * the input it feeds and an optional linked input, and exposes the shared NodeTree so subclasses
 * can resolve those Guids. Subclasses add the typed value and set Type after this constructor.
 */
using System;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes.IO
{
	using UnityEngine;
	using static NodeFactory;

	public class OutputBase

	{
		public const string CLASS_OUTPUTCONNECTOR = "outputconnector";
		public const string CLASS_OUTPUTCONNECTOR_LABEL = "outputconnector_label";
		public const string CLASS_OUTPUTCONNECTOR_SYMBOL = "outputconnector_symbol";
		public Guid OutputGuid { get; protected set; }

		public Guid OwnerGuid { get; protected set; }
		protected string m_DisplayName;

		public Action<Guid> OnInputRefChanged { get; set; }
		protected NodeTree m_NodeTree;
		private Guid m_InputReference;
		public Guid InputReference
		{
			get { return m_InputReference; }
			set
			{
				// Only a real change updates the field and raises OnInputRefChanged.
				if (value != m_InputReference)
				{
					m_InputReference = value;
					OnInputRefChanged?.Invoke(value);
				}
			}
		}
		/// <summary>
		/// Guid of an input whose connected value subclasses forward instead of their stored value;
		/// INVALID_GUID, set in the constructor, turns forwarding off.
		/// </summary>
		public Guid LinkedInputReference { get; set; }
		public VarType Type { get; protected set; }

		public NodeTree NodeTree
		{
			get
			{
				return m_NodeTree;
			}
		}
	
		public VisualElement ConnectorSymbol { get; set; }
		public VisualElement OutputConnectorBox { get; set; }

		
		public virtual string DisplayName
		{
			get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}

		public OutputBase(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, string displayName, VarType varType, string symbolClass = NodeBase.SYMBOL_CIRCLE_FILLED)
		{
			OwnerGuid = ownerGuid;
			OutputGuid = outputGuid;
			InputReference = NodeTree.INVALID_GUID;
			Type = varType;
			LinkedInputReference = NodeTree.INVALID_GUID;
			m_NodeTree = nodeTree;
			m_DisplayName = displayName;
		}
	}
}
