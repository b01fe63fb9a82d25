namespace Utilities.Networking
{
    /// <summary>
    /// Which side reads a per-object message: the authority (server), every remote copy, only the
    /// owner's copy or only the other copies. Local and Self messages are never sent.
    /// </summary>
    public enum NetworkWorldObjectMessageRecipientType
    {
        LocalAuthority,
        RemoteAuthority_All,
        RemoteAuthority_LocalOwner,
        RemoteAuthority_RemoteOwner,
        Local,
        Self
    }
}
