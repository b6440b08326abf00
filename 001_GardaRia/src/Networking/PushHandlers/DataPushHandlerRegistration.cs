/*
 * Immutable record linking a command string to its GardaRiaCommandType and handler;
 * IncommingPushHandler matches on Command and runs Delegate.
 */
namespace GardaRia.Networking.PushHandlers
{
    /// <summary>
    /// A command string with its handler and type.
    /// </summary>
    public class DataPushHandlerRegistration : IDataPushHandlerRegistration
    {
        public DataPushHandlerRegistration(string command, GardaRiaCommandType type, DataPushHandler handler)
        {
            Command = command;
            Type = type;
            Delegate = handler;
        }

        public string Command { get; }

        public DataPushHandler Delegate { get; }

        public GardaRiaCommandType Type { get; }
    }
}
