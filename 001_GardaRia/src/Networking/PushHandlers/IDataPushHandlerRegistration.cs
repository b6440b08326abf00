/*
 * Binds a command string and its type to a handler delegate.
 */
namespace GardaRia.Networking.PushHandlers
{
    public interface IDataPushHandlerRegistration
    {
        string Command { get; }
        DataPushHandler Delegate { get; }
        GardaRiaCommandType Type { get; }
    }
}
