/*
 * Names the two connection states a server can be in.
 */
namespace Assets.Plugins.GameModel.ServerSide
{
    public enum ServerStatus
    {
        Connected = 0,
        Disconnected
    }
}
