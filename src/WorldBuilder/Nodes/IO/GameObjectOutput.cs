/*
 * Exposes a game-object identifier (a Guid) as a node output, read through a supplied delegate or,
 * by default, from a connected linked input or the stored id. It reuses the string-output
 * connector state and then retypes itself as GameObject after the base constructor has run.
 */
namespace WorldBuilder.Nodes.IO
{
    using System;

    public class GameObjectOutput : StringOutput
    {
        private Guid m_GameObjectId;
        private Func<Guid> GetGameObjectValue;
        public Guid GameObjectValue
        {
            // Reads always go through the delegate, so a value given to the setter is returned
            // only while the default getter is active and no connected linked input overrides it.
            get { return GetGameObjectValue(); }
            set { m_GameObjectId = value; }
        }

        private Guid InternalGetGameObjectValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                var linkedInput = m_NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetGameObjectId();
                }
            }

            return m_GameObjectId;
        }
        public GameObjectOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<Guid> getValue, string displayName = "Object") : base(nodeTree, ownerGuid, outputGuid, null, canEditValue:false, displayName)
        {
            if (getValue != null)
            {
                GetGameObjectValue = getValue;
            }
            else
            {
                GetGameObjectValue = InternalGetGameObjectValue;
            }

            Type = NodeFactory.VarType.GameObject;
        }

        public void SetGetValueFunc(Func<Guid> getValue = null)
        {
            if (getValue != null)
            {
                GetGameObjectValue = getValue;
            }
            else
            {
                GetGameObjectValue = InternalGetGameObjectValue;
            }
        }
    }
}
