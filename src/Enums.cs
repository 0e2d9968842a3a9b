using System;

public enum AuthModeOption
{
    Auth,
    AuthOnce,
    AuthOnceWss,
}

/// <remarks>
/// This Character States gets synced over the network.
/// This way each client can animate the players the same way.
/// </remarks>
public enum CharacterState
{
    Idle,
    Walking,
    Trotting,
    Running,
    Jumping,
}

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}

/// <summary>
/// Internally used key-names for encryption setup.
/// </summary>
public static class EncryptionDataParameters
{
    /// <summary>(byte) 0</summary>
    public const byte Mode = 0;
    /// <summary>(byte) 1</summary>
    public const byte Secret1 = 1;
    /// <summary>(byte) 2</summary>
    public const byte Secret2 = 2;
}

/// <summary>
/// DatagramEncryption is set to 10 explicitly, so its value does not follow PayloadEncryption.
/// </summary>
public enum EncryptionMode
{
    PayloadEncryption,
    DatagramEncryption = 10
}

/// <summary>
/// Byte values are set explicitly; keep them unchanged, as they are part of the join request.
/// </summary>
public enum JoinMode : byte
{
    Default = 0,
    CreateIfNotExists = 1,
    JoinOrRejoin = 2,
    RejoinOnly = 3,

}

internal enum JoinType
{
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}

/// <summary>
/// No value 1 is defined; keep the explicit numbers as they are.
/// </summary>
public enum LobbyType : byte
{
    Default = 0, SqlLobby = 2, AsyncRandomLobby = 3
}

public enum MatchmakingMode : byte
{
    FillRoom, SerialMatching, RandomMatching
}

public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All,
}

public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All,
}

public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full,
}

/// <summary>Defines which content may be in the Custom Properties of a room or player. Used in Room.SetPropertiesListedInLobby.</summary>
[Flags]
public enum PropertyTypeFlag : byte
{
    /// <summary>Empty list.</summary>
    None = 0x0,
    Game = 0x1,
    Actor = 0x2,
    /// <summary>Both player and room properties will be sent to the lobby.</summary>
    GameAndActor = Game | Actor,
}

/// <summary>ReceiverGroup defines the target players of an RPC or event.</summary>
public enum ReceiverGroup : byte
{
    Others = 0,

    All,

    /// <summary>
    /// Only the master client gets the event or RPC.
    /// </summary>
    MasterClient
}

public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}

public enum ViewSynchronization
{
    Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange
}
