// Stand-in for the broadcaster host's SDK: StreamAuth, the arguments the host passes to it and the
// exceptions it reads back. The real SDK can't be had; see README.md.
using System;
using System.Collections.Generic;

using SplitMediaLabs.Xsplit.AddinFramework;
using SplitMediaLabs.Xsplit.AddinFramework.Classes;

namespace SplitMediaLabs.StreamingSdk
{
    /// <summary>
    /// A channel's stream authorization; the host calls its virtual hooks to go live.
    /// </summary>
    public class StreamAuth
    {
        public Channel Channel { get; set; }

        public string Username { get; set; }

        public virtual string ApiDomain
        {
            get { return null; }
        }

        public virtual bool CheckRtmp()
        {
            return false;
        }

        public virtual bool IsAutoSelectLocation(StartStreamArgs streamArgs)
        {
            return false;
        }

        public virtual void OnBeforeGetBestLocationAsync(StartStreamArgs streamArgs)
        {
        }

        public virtual bool GetRtmp(out string rtmpUrl, out string streamName)
        {
            rtmpUrl = this.Channel.RtmpUrl;
            streamName = this.Channel.StreamName;
            return !string.IsNullOrEmpty(rtmpUrl) && !string.IsNullOrEmpty(streamName);
        }

        /// <summary>
        /// Fills the args' RtmpUrl from <see cref="GetRtmp(out string, out string)"/>.
        /// </summary>
        public virtual bool GetRtmp(StartStreamArgs streamArgs)
        {
            string rtmpUrl, streamName;
            bool retVal = this.GetRtmp(out rtmpUrl, out streamName);
            streamArgs.RtmpUrl = rtmpUrl;
            return retVal;
        }

        public virtual void OnBeforeStreamStop(StartStreamArgs streamArgs)
        {
        }
    }
}

namespace SplitMediaLabs.Xsplit.AddinFramework.Classes
{
    /// <summary>
    /// What the host hands to a StreamAuth when it tests ingests or goes live.
    /// </summary>
    public class StartStreamArgs
    {
        public StartStreamArgs(Channel channel)
        {
            this.Channel = channel;
            this.Ingests = new Dictionary<string, string>();
        }

        public Channel Channel { get; set; }
        public IDictionary<string, string> Ingests { get; set; }
        public string RtmpUrl { get; set; }
        public string AutoIngestName { get; set; }
        public string AutoIngestUrl { get; set; }
        public bool xsplitbwtest { get; set; }

        /// <summary>Set by the StreamAuth when going live fails; the host shows its message.</summary>
        public Exception Exception { get; set; }

        public void IngestsRemove(string name)
        {
            this.Ingests.Remove(name);
        }
    }

    /// <summary>An error whose message the host shows to the user.</summary>
    public class ShowMessageException : Exception
    {
        public ShowMessageException(string message) : base(message) { }
    }

    /// <summary>An error already handled by the plug-in; the host shows nothing.</summary>
    public class HandledException : Exception
    {
        public HandledException(string message) : base(message) { }
    }
}
