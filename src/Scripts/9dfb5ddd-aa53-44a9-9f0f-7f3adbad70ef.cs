/*
 * The default value 0 is None, and GameServer is 2.
 */
namespace Kitty.Connection
{
    public enum ConnectionStatus
    {
        None,
        Internet,
        GameServer
    }
}
