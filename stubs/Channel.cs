// Stand-in for the broadcaster host's SDK (SplitMediaLabs.Xsplit.AddinFramework.Channel): the channel
// data object as the plug-in uses it. The real SDK can't be had; see README.md.
using System.Collections.Generic;

namespace SplitMediaLabs.Xsplit.AddinFramework
{
    /// <summary>
    /// A broadcast channel: names, stream key, encoder settings and the RTMP config map.
    /// </summary>
    public class Channel
    {
        private Dictionary<string, string> _rtmpConfig = new Dictionary<string, string>();

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string StreamName { get; set; }
        public string RtmpUrl { get; set; }
        public string PreferredRtmpUrl { get; set; }
        public string RecordingFileType { get; set; }
        public string PluginVersion { get; set; }
        public string VCodec { get; set; }
        public string CodecCommands { get; set; }
        public string Preset { get; set; }
        public int BFrames { get; set; }

        /// <summary>Video bitrate in kbit/s.</summary>
        public string MaxBitrate { get; set; } = "3000";

        /// <summary>Audio bitrate in bit/s.</summary>
        public string ABitRate { get; set; } = "128000";

        /// <summary>
        /// Returns the RTMP config value for the key, or null when it is unset.
        /// </summary>
        public string GetRtmpConfig(string key)
        {
            string value;
            return this._rtmpConfig.TryGetValue(key, out value) ? value : null;
        }

        public void SetRtmpConfig(string key, string value)
        {
            this._rtmpConfig[key] = value;
        }

        /// <summary>
        /// Copies every setting, the RTMP config map too.
        /// </summary>
        public Channel Clone()
        {
            Channel clone = (Channel)this.MemberwiseClone();
            clone._rtmpConfig = new Dictionary<string, string>(this._rtmpConfig);
            return clone;
        }
    }
}
