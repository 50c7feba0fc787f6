namespace gs.judi
{
    /// <summary>
    /// The JUDI: the id analytics and attribution know this player's device by, which is this installation's id
    /// (Client.ClientId, made once and kept in the device's store). Null before the library is started.
    /// </summary>
    public static class JudiManager
    {
        public static string GetJUDI()
        {
            Client api = GS.Api;
            return api == null ? null : api.ClientId;
        }
    }
}
