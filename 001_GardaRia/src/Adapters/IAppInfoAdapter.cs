/*
 * Installed app version as strings and as a comparable System.Version.
 */
using System;

namespace GardaRia.Adapters
{
    public interface IAppInfoAdapter
    {
        string Version { get; }
        string VersionCode { get; }
        Version FullVersion { get; }
    }
}
