/*
 * Acts as the host around the channel properties dialog, showing it again and again until it
 * closes with anything but OK. After each OK it prints the saved channel's names and the
 * authorization's RTMP check. It then asks the authorization for ingests on one StartStreamArgs
 * and for the go-live URL on another, and prints the ingest pairs and either the channel's RTMP
 * URL and "bv" config value or the failure message. The channel the dialog returns is the one the
 * next pass edits.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using SplitMediaLabs.Xsplit;
using SplitMediaLabs.Xsplit.AddinFramework;
using SplitMediaLabs.Xsplit.AddinFramework.Classes;

namespace NorroRa.Example
{
    /// <summary>
    /// The host's part: the channel properties dialog for a new channel, then going live with it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            AddinHost host = new AddinHost();
            Channel channel = new Channel();
            // Each channel saved with OK goes live; then its properties open again, as when the user
            // edits the channel. Cancel ends.
            while (true)
            {
                // Disposing is needed because a form shown with ShowDialog is only hidden, not
                // disposed, when it closes.
                using (NorroRaProps props = new NorroRaProps(new ChannelPropsArgs(host, channel)))
                {
                    if (props.ShowDialog() != DialogResult.OK)
                    {
                        Console.WriteLine("Cancelled");
                        return;
                    }

                    channel = props.Channel;
                    Console.WriteLine("DisplayName: {0}", channel.DisplayName);
                    Console.WriteLine("StreamName: {0}", channel.StreamName);
                    Console.WriteLine("CheckRtmp: {0}", props.StreamAuth.CheckRtmp());

                    StartStreamArgs ingestArgs = new StartStreamArgs(channel);
                    props.StreamAuth.OnBeforeGetBestLocationAsync(ingestArgs);
                    Console.WriteLine("Ingests: {0}", string.Join(", ", ingestArgs.Ingests.Select(i => i.Key + " = " + i.Value)));

                    StartStreamArgs streamArgs = new StartStreamArgs(channel);
                    if (props.StreamAuth.GetRtmp(streamArgs))
                    {
                        Console.WriteLine("RtmpUrl: {0}", channel.RtmpUrl);
                        Console.WriteLine("bv: {0}", channel.GetRtmpConfig("bv"));
                    }
                    else
                    {
                        // A failure may carry no exception, hence the placeholder.
                        Console.WriteLine("Go-live failed: {0}", streamArgs.Exception == null ? "(no message)" : streamArgs.Exception.Message);
                    }
                }
            }
        }
    }
}
