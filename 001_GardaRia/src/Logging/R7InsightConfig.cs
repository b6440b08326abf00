/*
 * Base settings for the InsightCore AsyncLogger: every value but Token has a fixed getter, and
 * every setter throws NotSupportedException. Token's getter also throws, so a derived class must
 * override it before R7InsightTarget reads it in its constructor.
 */
using System;
using InsightCore.Net;

namespace GardaRia.Logging
{
    public abstract class R7InsightConfig : IAsyncLoggerConfig
    {
        protected R7InsightConfig()
        {
        }

        public virtual string Token
        {
            // Throws until overridden; this is the only virtual member.
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public bool Debug
        {
            get => false;
            set => throw new NotSupportedException();
        }

        public bool UseSsl
        {
            get => true;
            set => throw new NotSupportedException();
        }

        public bool IsUsingDataHub
        {
            get => false;
            set => throw new NotSupportedException();
        }

        public string DataHubAddress
        {
            get => null;
            set => throw new NotSupportedException();
        }

        public int DataHubPort
        {
            get => 0;
            set => throw new NotSupportedException();
        }

        public bool LogHostname
        {
            // Host name logging is switched on while HostName stays null.
            get => true;
            set => throw new NotSupportedException();
        }

        public string HostName
        {
            get => null;
            set => throw new NotSupportedException();
        }

        public string LogID
        {
            get => null;
            set => throw new NotSupportedException();
        }

        public string Region
        {
            get => "us";
            set => throw new NotSupportedException();
        }
    }
}
