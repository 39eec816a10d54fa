/*
 * Numbers every kind of message sent over the connections; ProcessMessage reads this value from
 * the first two bytes of a received payload to choose a handler.
 */
namespace Daltavio.VRWeb.NetworkMessages
{
    /// <summary>
    /// Values run from 0 in declaration order, so inserting or moving a member renumbers every
    /// later one and changes what goes on the wire.
    /// </summary>
    public enum MessageType : short
    {
        UserNonVrUpdate,
        UserVrUpdate,
        UserJoin,
        UserJoined,
        UserDisconnect,
        // 4

        UpdateMaster,
        UpdateRuntime,
        // 6

        EventRequest,
        SpawnRequest,
        DestructionRequest,

        ObjectUpdate,
        // 10

        RuntimeServerReady,
        // 11
        
        CloseServerMessage,
        // 12
        
        EntranceServerStart,
        // 13
        
        EntranceServerUpdate,
        // 14
        
        RuntimeServerRequest,
        // 15
        
        RuntimeServerTransferRequest,
        // 16
        
        RuntimeServerRequestResponse,
        // 17
        
        RuntimeServerTransferRequestResponse,
        // 18

        UserChangeAvatarMessage, 
        // 19
        
        Error, 
        // 20
    }
}
