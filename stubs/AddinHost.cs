// Stand-in for the broadcaster host program: IAddinHost as the plug-in calls it, and a plain host that
// runs a simulated FTL bandwidth test. The real host (and its encoder) can't be had; see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SplitMediaLabs.Xsplit.AddinFramework.Classes;

namespace SplitMediaLabs.Xsplit.AddinFramework
{
    /// <summary>
    /// The calls a plug-in makes into the host program.
    /// </summary>
    public interface IAddinHost
    {
        object CallFunction2(string name);
        void StartBWTest(StartStreamArgs streamArgs, Action<string> log);
        void GetBWStats(ref long slowRetryCount, ref long lastSendBytesPerSec, ref long totalFramesRetried, ref long avgSendBytesPerSec);
        void StopBWTest();
    }

    /// <summary>
    /// A plain host: no encoder, the bandwidth test reports the rate it is asked for, capped by the
    /// uplink in kbit/s that the environment variable HOST_UPLINK_KBITS sets (no cap when unset).
    /// </summary>
    public class AddinHost : IAddinHost
    {
        private volatile bool _testRunning;
        private long _testKbits;

        /// <summary>The host's main window; null when the host shows none.</summary>
        public Form MainForm { get; set; }

        public object CallFunction2(string name)
        {
            return name == "getmainform" ? this.MainForm : null;
        }

        /// <summary>
        /// Connects to the ingest host of the channel's "ftl://host|key|..." URL and logs the
        /// connection's events as the encoder would.
        /// </summary>
        public void StartBWTest(StartStreamArgs streamArgs, Action<string> log)
        {
            this._testRunning = false;
            string url = streamArgs.Channel.PreferredRtmpUrl ?? "";
            string host = url.StartsWith("ftl://") ? url.Substring("ftl://".Length).Split('|')[0] : "";
            try
            {
                Dns.GetHostAddresses(host);
            }
            catch (Exception)
            {
                log("NetConnection.Connect.Failed");
                return;
            }

            long kbits = (long)double.Parse(streamArgs.Channel.MaxBitrate, CultureInfo.InvariantCulture);
            string uplink = Environment.GetEnvironmentVariable("HOST_UPLINK_KBITS");
            this._testKbits = string.IsNullOrEmpty(uplink) ? kbits : Math.Min(kbits, long.Parse(uplink, CultureInfo.InvariantCulture));
            this._testRunning = true;
            log("NetConnection.Connect.Success");
            log("NetStream.Publish.Start");
        }

        public void GetBWStats(ref long slowRetryCount, ref long lastSendBytesPerSec, ref long totalFramesRetried, ref long avgSendBytesPerSec)
        {
            if (!this._testRunning)
            {
                throw new COMException("No bandwidth test is running");
            }
            lastSendBytesPerSec = avgSendBytesPerSec = this._testKbits * 1000 / 8;
        }

        public void StopBWTest()
        {
            this._testRunning = false;
        }
    }
}

namespace SplitMediaLabs.Xsplit
{
    using SplitMediaLabs.Xsplit.AddinFramework;

    /// <summary>
    /// What the host hands to a channel properties dialog.
    /// </summary>
    public class ChannelPropsArgs
    {
        public ChannelPropsArgs(IAddinHost addinHost, Channel channel)
        {
            this.AddinHost = addinHost;
            this.Channel = channel;
            this.Properties = new Dictionary<string, string>();
        }

        public IAddinHost AddinHost { get; private set; }
        public Channel Channel { get; private set; }
        public IDictionary<string, string> Properties { get; private set; }

        /// <summary>The named property as a number; 0 when unset.</summary>
        public int GetIntegerProperty(string name)
        {
            string value;
            return this.Properties.TryGetValue(name, out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        }
    }
}
