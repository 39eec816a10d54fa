/*
 * Models one input connector of a node graph: it holds the Guid of the output it is wired to and
 * converts that output's value into whatever type the caller asks for. Each Get method follows the
 * same path: check the connection, look the output up in the shared NodeTree by Guid,
 * pattern-match on the concrete output class, and fall back to a neutral default (false, 0, "", a
 * zero vector, white, the invalid Guid or null). TryConnectTo and ResetOutput keep the references
 * on both ends in step, and flow inputs carry an action that runs their owning node.
 */
namespace WorldBuilder.Nodes.IO
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

    public class InputBase
	{
		public const string CLASS_INPUTCONNECTOR = "inputconnector";
		public const string CLASS_INPUTCONNECTOR_LABEL = "inputconnector_label";
		public const string CLASS_INPUTCONNECTOR_SYMBOL = "inputconnector_symbol";

		protected NodeTree m_NodeTree;
		/// <summary>
		/// Guid of the connected output, or NodeTree.INVALID_GUID when unconnected; only a tree
		/// lookup turns it into an object.
		/// </summary>
		private Guid m_OutputReference;
		public Action<Guid> OnOutputRefChanged { get; set; }
		protected string m_DisplayName;

		public Action RunAction { get; set; }

		public virtual string DisplayName
		{
			get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}

		public Guid OwnerGuid { get; protected set; }
		public Guid InputGuid { get; protected set; }
		public Guid OutputReference
		{
			get { return m_OutputReference; }
			set
			{
				// The change test means OnOutputRefChanged fires only on a real change, so
				// assigning the same Guid again is silent.
				if (value != m_OutputReference)
				{
					m_OutputReference = value;
					OnOutputRefChanged?.Invoke(value);
				}
			}
		}
		public NodeFactory.VarType Type { get; protected set; }

		/// <summary>
		/// Output types accepted in addition to Type itself; when this is null only an exact type
		/// match can connect.
		/// </summary>
		public virtual List<NodeFactory.VarType> CompatibleTypes { get; set; }

		public InputBase(NodeTree nodeTree, Guid ownerGuid, Guid inputGuid, string displayName, NodeFactory.VarType varType, string symbolClass= NodeBase.SYMBOL_CIRCLE_FILLED)
        {
            OwnerGuid = ownerGuid;
            InputGuid = inputGuid;
            // OnOutputRefChanged has not been assigned yet at this point, so this initial reset
            // notifies no one.
            OutputReference = NodeTree.INVALID_GUID;
            Type = varType;
            m_NodeTree = nodeTree;
            m_DisplayName = displayName;

           
            // Only flow inputs bind RunAction, and only when the owner node is already registered
            // in the tree; otherwise ExecuteRunAction looks the node up when it is called.
            if (nodeTree != null && varType == NodeFactory.VarType.Flow)
            {
                var node = nodeTree.FindNode(ownerGuid);
                if (node != null)
                {
                    RunAction = node.Run;
                }
            }
        }

        /// <summary>
        /// A reference counts as valid only while the tree can still resolve it, so an output
        /// removed from the tree makes this false even though OutputReference itself is unchanged.
        /// </summary>
        public bool HasValidConnection()
        {
            if (OutputReference == NodeTree.INVALID_GUID)
                return false;

            var output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
                return true;

            return false;
        }

        public virtual bool GetBool()
        {
            if (!HasValidConnection())
                return false;

            // The conversion depends on this input's declared Type; an input of any type other
            // than Bool or Int returns false.
            switch (Type)
            {
                case NodeFactory.VarType.Bool:
                    if (HasValidConnection())
                    {
                        var output = m_NodeTree.FindOutput(OutputReference);
                        if (output != null && output is BoolOutput)
                        {
                            return (output as BoolOutput).BoolValue;
                        }
                    }
                    // Reached when the connected output is not a BoolOutput; a Bool input then
                    // reports true.
                    return true;
                case NodeFactory.VarType.Int:
                    if (HasValidConnection())
                    {
                        var output = m_NodeTree.FindOutput(OutputReference);
                        if (output != null && output is IntOutput)
                        {
                            // Any nonzero integer counts as true, e.g. 3 gives true and 0 gives
                            // false.
                            return (output as IntOutput).IntValue != 0;
                        }
                    }
                    break;
            }
            
            return false;
        }

        public virtual float GetFloat()
        {
            if (!HasValidConnection())
                return 0f;

            var output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
                return 0f;

			// Only Float and Int inputs convert; vector outputs contribute their x component, so a
			// Vector3Output holding (2.5, 1, 0) yields 2.5.
			switch (Type)
			{
				case NodeFactory.VarType.Float:
				case NodeFactory.VarType.Int:
                    if (output != null)
                    {
                        if (output is FloatOutput floatOutput)
                        {
                            return floatOutput.FloatValue;
                        }
                        else if (output is IntOutput intOutput)
                        {
                            return intOutput.IntValue;
                        }
                        else if (output is Vector2Output vector2Output)
                        {
                            return vector2Output.Vector2Value.x;
                        }
                        else if (output is Vector3Output vector3Output)
                        {
                            return vector3Output.Vector3Value.x;
                        }
					    else if (output is Vector4Output vector4Output)
                        {
                            return vector4Output.Vector4Value.x;
                        }
					}
                    return 0f;
            }
            return 0f;
        }

        public virtual int GetInt()
        {
            if (!HasValidConnection())
                return 0;

            var output = m_NodeTree.FindOutput(OutputReference);

            // Same type gate as GetFloat; float and vector components are cast to int, which
            // truncates toward zero, so 2.9 gives 2 and -2.7 gives -2.
            switch (Type)
            {
                case NodeFactory.VarType.Float:
                case NodeFactory.VarType.Int:
                    if(output != null)
                    {
                        if (output is FloatOutput floatOutput)
                        {
                            return (int)floatOutput.FloatValue;
                        }
                        else if (output is IntOutput intOutput)
                        {
                            return intOutput.IntValue;
                        }
                        else if (output is Vector2Output vector2Output)
                        {
                            return (int)vector2Output.Vector2Value.x;
                        }
                        else if (output is Vector3Output vector3Output)
                        {
                            return (int)vector3Output.Vector3Value.x;
                        }
					    else if (output is Vector4Output vector4Output)
                        {
                            return (int)vector4Output.Vector4Value.x;
                        }
					}
                    return 0;
            }
            return 0;
        }

        public virtual string GetString()
        {
            if (!HasValidConnection())
                return "";

            var output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
            {
                // The StringOutput test comes last because IntOutput, the vector outputs and
                // GameObjectOutput all derive from StringOutput; testing it first would return
                // their text instead of their typed value.
                if (output is IntOutput intOutput)
                {
                    return intOutput.IntValue.ToString();
                }
				else if (output is BoolOutput boolOutput)
                {
                    return boolOutput.BoolValue.ToString();
                }
                else if (output is FloatOutput floatOutput)
                {
                    // float.ToString uses the current culture, so the decimal separator can be a
                    // comma.
                    return floatOutput.FloatValue.ToString();
                }
                else if (output is Vector2Output vector2Output)
                {
                    return vector2Output.Vector2Value.ToString();
                }
                else if (output is Vector3Output vector3Output)
                {
                    return vector3Output.Vector3Value.ToString();
                }
                else if (output is Vector4Output vector4Output)
                {
                    return vector4Output.Vector4Value.ToString();
                }
                else if (output is GameObjectOutput gameObjectOutput)
                {
                    // The name is resolved through ObjectManager from the Guid the game-object
                    // output currently reports.
                    return Core.Components.ObjectManager.Instance.GetObjectIdentifierData(gameObjectOutput.GameObjectValue).gameObject.name;
                }
                else if (output is StringOutput stringOutput)
                {
                    return stringOutput.StringValue;
                }
            }
            return "";
        }

        public virtual Vector2 GetVector2()
        {
            if (!HasValidConnection())
                return Vector2.zero;

            var output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
                return Vector2.zero;

            // Wider vectors go through Unity's implicit conversions, which drop the extra
            // components, e.g. (1, 2, 3) becomes (1, 2).
            if (output is Vector2Output vector2Output)
            {
                return vector2Output.Vector2Value;
            }
            else if (output is Vector3Output vector3Output)
            {
                return vector3Output.Vector3Value;
            }
            else if (output is Vector4Output vector4Output)
            {
                return vector4Output.Vector4Value;
            }
            return Vector2.zero;
        }

        public virtual Vector3 GetVector3()
        {
            if (!HasValidConnection())
                return Vector3.zero;

            var output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
                return Vector3.zero;

            if (output is Vector3Output vector3Output)
            {
                return vector3Output.Vector3Value;
            }
            else if (output is Vector4Output vector4Output)
            {
                return vector4Output.Vector4Value;
            }
            else if (output is ColorOutput colorOutput)
            {
                // The colour's r, g and b become x, y and z; alpha is dropped.
                var color = colorOutput.GetColorValue;
                return new Vector3(color.r, color.g, color.b);
            }
            return Vector3.zero;
        }

        public virtual Vector4 GetVector4()
        {
            if (!HasValidConnection())
                return Vector4.zero;

            var output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
                return Vector4.zero;

            if (output is Vector4Output vector4Output)
            {
                return vector4Output.Vector4Value;
            }
            else if (output is ColorOutput colorOutput)
            {
                var color = colorOutput.GetColorValue;
                return new Vector4(color.r, color.g, color.b, color.a);
            }
            return Vector4.zero;
        }

        public virtual Guid GetGameObjectId()
		{
			if (!HasValidConnection())
				return NodeTree.INVALID_GUID;

			var output = m_NodeTree.FindOutput(OutputReference);
			if (output != null)
			{
				if (output is GameObjectOutput gameObjectOutput)
				{
					return gameObjectOutput.GameObjectValue;
				}
			}
			return NodeTree.INVALID_GUID;
		}

        public virtual Color GetColor()
        {
            // An unconnected input, or an output of an unsupported kind, yields white rather than
            // black.
            if (!HasValidConnection())
                return Color.white;

            var output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
            {
                if (output is ColorOutput colorOutput)
                    return colorOutput.GetColorValue;
                else if (output is Vector4Output vector4Output)
                {
                    var value = vector4Output.Vector4Value;
                    // Vector components are treated as 0..1 channels and scaled to bytes, then
                    // Color32 converts implicitly to a float Color; (0.5, 1, 2, 0) becomes bytes
                    // 127, 255, 255, 0.
                    return new Color32(ScaleToByte(value.x),
                        ScaleToByte(value.y), ScaleToByte(value.z), ScaleToByte(value.w));
                }
                else if (output is Vector3Output vector3Output)
                {
                    var value = vector3Output.Vector3Value;
                    // A Vector3 carries no alpha, so the resulting colour is fully opaque.
                    return new Color32(ScaleToByte(value.x),
                        ScaleToByte(value.y), ScaleToByte(value.z), 255);
                }
            }

            return Color.white;
        }

        private byte ScaleToByte(float colorValue)
        {
            // The value is clamped to 0..1 before scaling and the cast truncates, so 0.5 gives 127
            // and -1 gives 0.
            return (byte)(Mathf.Clamp01(colorValue) * 255);
        }

        /// <summary>
        /// Returns null both when unconnected and when the connected output is not a
        /// TaskDescriptionOutput.
        /// </summary>
        public virtual TaskNode.TaskDescription GetTaskDescription()
		{
			if (!HasValidConnection())
				return null;

			var output = m_NodeTree.FindOutput(OutputReference);
			if (output != null && output is TaskDescriptionOutput taskDescOutput)
				return taskDescOutput.TaskDescriptionValue;
			
			return null;
		}

        /// <summary>
        /// Wires this input to an output by storing each side's Guid on the other. The link is
        /// refused when both connectors belong to the same node or when the types are incompatible.
        /// </summary>
        public bool TryConnectTo(OutputBase output, bool testLoop = true)
        {
            if (output.OwnerGuid == this.OwnerGuid)
            {

                Debug.Log("trying to connect to yourself is not allowed");
                return false;

            }
            else if (!IsCompatible(output))
            {
                Debug.Log(string.Format("trying to connect output type {0} to input type {1} is not allowed", output.Type, Type));
                return false;

            }

			// Flow links are written first and tested afterwards because the loop check walks the
			// tree with the new references in place; on a loop both previous references are
			// restored and false is returned. Passing testLoop as false skips the check.
			if (Type == NodeFactory.VarType.Flow)
			{
				var oldInputRef = output.InputReference;
				var oldOutputRef = this.OutputReference;

				output.InputReference = this.InputGuid;
				this.OutputReference = output.OutputGuid;

				if (testLoop && m_NodeTree.IsConnectionLooping(output.OwnerGuid, output))
				{
					Debug.LogWarning("looping flow is invalid!");
					output.InputReference = oldInputRef;
					this.OutputReference = oldOutputRef;
					return false;
				}
			}
			else
			{
				output.InputReference = this.InputGuid;
                this.OutputReference = output.OutputGuid ;
			}
            return true;
        }

        /// <summary>
        /// An exact Type match always passes; otherwise the output's type must appear in
        /// CompatibleTypes.
        /// </summary>
        protected bool IsCompatible(OutputBase output)
        {
            if (Type == output.Type)
            {
                return true;
            }
            else if(CompatibleTypes == null)
            {
                return false;
            }
            else
            {
                foreach (var varType in CompatibleTypes)
                {
                    if (varType.Equals(output.Type))
                    {
                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Clears both ends of the link: the previously connected output forgets this input, then
        /// this input's reference is reset, which raises OnOutputRefChanged if it held a value.
        /// </summary>
        public void ResetOutput()
        {
            var old = m_NodeTree.FindOutput(OutputReference);
            if(old != null)
			    old.InputReference = NodeTree.INVALID_GUID;
			
            this.OutputReference = NodeTree.INVALID_GUID;
        }

        /// <summary>
        /// Prefers the action bound at construction; without one it finds the owning node at call
        /// time and runs it, doing nothing if the node is not found.
        /// </summary>
        public void ExecuteRunAction()
        {
            if (RunAction == null)
            {
                m_NodeTree.FindNode(OwnerGuid)?.Run();
            }
            else
            {
                RunAction();
            }
        }
    }
}
