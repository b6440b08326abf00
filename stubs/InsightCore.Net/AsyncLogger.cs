// Plain stand-in for InsightCore.Net, the client of Rapid7's hosted log service, which can't be
// had here: it takes the settings and keeps the lines it is given instead of sending them.
using System.Collections.Concurrent;

namespace InsightCore.Net
{
    public interface IAsyncLoggerConfig
    {
        string Token { get; }
        bool Debug { get; }
        bool UseSsl { get; }
        bool IsUsingDataHub { get; }
        string DataHubAddress { get; }
        int DataHubPort { get; }
        bool LogHostname { get; }
        string HostName { get; }
        string LogID { get; }
        string Region { get; }
    }

    public class AsyncLogger
    {
        /// <summary>
        /// Lines queued for the log service.
        /// </summary>
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        public void setToken(string token) { }
        public void setDebug(bool debug) { }
        public void setUseSsl(bool useSsl) { }
        public void setIsUsingDataHub(bool isUsingDataHub) { }
        public void setDataHubAddr(string dataHubAddress) { }
        public void setDataHubPort(int port) { }
        public void setUseHostName(bool useHostName) { }
        public void setHostName(string hostName) { }
        public void setLogID(string logId) { }
        public void setRegion(string region) { }

        public void AddLine(string line)
        {
            Lines.Enqueue(line);
        }
    }
}
