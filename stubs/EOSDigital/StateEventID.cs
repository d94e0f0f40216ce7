// Stand-in for EOSDigital's StateEventID: camera state events the kiosk reacts to.
namespace EOSDigital.SDK
{
    public enum StateEventID
    {
        Shutdown
    }
}
