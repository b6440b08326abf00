/*
 * Routes incoming push commands and URLs: data commands by action name with optional string
 * parameters or by URI, app-specific command URLs, and technical URLs, with synchronous checks
 * that classify a URL first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Models;
using GardaRia.Networking.PushHandlers;

namespace GardaRia.Networking
{
    public interface IIncommingPushHandler
    {
        Task<PushHandlerCommandResult> ProcessDataCommandAsync(string action, Dictionary<string, string> parameters = null);
        Task<PushHandlerCommandResult> ProcessDataCommandAsync(Uri actionUri);
        Task<PushHandlerCommandResult> ProcessGardaRiaCommandAsync(string url);

        GardaRiaCommandType GetGardaRiaCommandType(string url);
        Task<bool> ProcessTechnicalUrlAsync(string url);
        bool IsTechnicalUrl(string url);
    }
}
