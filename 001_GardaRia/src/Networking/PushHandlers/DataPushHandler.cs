/*
 * Async handler taking a command's string parameters and returning a PushHandlerCommandResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Models;

namespace GardaRia.Networking.PushHandlers
{
    public delegate Task<PushHandlerCommandResult> DataPushHandler(Dictionary<string, string> commandParameters);
}
