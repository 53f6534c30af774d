// Stand-in for the broadcaster host's SDK helpers (SplitMediaLabs.Xsplit.AddinFramework and
// XSplit.ControlLibrary): HTTP requests, encoder parameters, config look-up, debug output and the
// shared loading image. The real SDK can't be had; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace SplitMediaLabs.Xsplit.AddinFramework
{
    public static class Utils
    {
        /// <summary>The host's version, as it names itself to an ingest.</summary>
        public static string AssemblyFileVersion
        {
            get { return FileVersionInfo.GetVersionInfo(typeof(Utils).Assembly.Location).FileVersion; }
        }

        /// <summary>
        /// A GET request; returns the body, also the body of an error status. Throws when no
        /// answer came.
        /// </summary>
        public static string GenerateHttpWebRequestResponse(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    return ReadBody(response);
                }
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    throw;
                }
                using (e.Response)
                {
                    return ReadBody(e.Response);
                }
            }
        }

        private static string ReadBody(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Splits "&amp;"-separated "key:value" items (split at the last ":") into an ordered map;
        /// the other items go to <paramref name="ffmpegParams"/>.
        /// </summary>
        public static EncoderParams ParseEncoderParams(string commands, out string ffmpegParams)
        {
            EncoderParams keyParams = new EncoderParams();
            List<string> rest = new List<string>();
            foreach (string item in (commands ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = item.LastIndexOf(':');
                if (colon > 0)
                {
                    keyParams[item.Substring(0, colon)] = item.Substring(colon + 1);
                }
                else
                {
                    rest.Add(item);
                }
            }
            ffmpegParams = string.Join("&", rest);
            return keyParams;
        }
    }

    /// <summary>
    /// Encoder parameters in the order they were added.
    /// </summary>
    public class EncoderParams : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string this[string key]
        {
            get { return this._values[key]; }
            set
            {
                if (!this._values.ContainsKey(key))
                {
                    this._keys.Add(key);
                }
                this._values[key] = value;
            }
        }

        public int Count
        {
            get { return this._keys.Count; }
        }

        public bool ContainsKey(string key)
        {
            return this._values.ContainsKey(key);
        }

        /// <summary>Joins the items back, as in ToString("&amp;", ":").</summary>
        public string ToString(string itemSeparator, string keySeparator)
        {
            return string.Join(itemSeparator, this.Select(p => p.Key + keySeparator + p.Value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return this._keys.Select(k => new KeyValuePair<string, string>(k, this._values[k])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public static class StaticClass
    {
        /// <summary>
        /// The environment variable, else the appSettings entry, else the default.
        /// </summary>
        public static T CheckConfig<T>(string envName, string configName, T defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(envName);
            if (string.IsNullOrEmpty(value))
            {
                value = ConfigurationManager.AppSettings[configName];
            }
            return string.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class Utility
    {
        public static void WriteToDebugView(string message, string category = null)
        {
            Trace.WriteLine(message, category);
        }
    }
}

namespace SplitMediaLabs.Xsplit.AddinFramework.Properties
{
    public static class Resources
    {
        /// <summary>The loading image: a new blank image on each call; the caller disposes it.</summary>
        public static Image download
        {
            get { return new Bitmap(32, 32); }
        }
    }
}

namespace XSplit.ControlLibrary
{
    public static class Utils
    {
        public static void WriteToDebugView(string message)
        {
            Trace.WriteLine(message);
        }
    }
}

namespace XSplit.ControlLibrary.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>Runs the action on the control's UI thread.</summary>
        public static void InvokeIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
