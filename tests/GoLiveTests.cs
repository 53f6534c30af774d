using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

using NorroRa.ApiBase;
using SplitMediaLabs.Xsplit.AddinFramework;
using SplitMediaLabs.Xsplit.AddinFramework.Classes;
using Xunit;

namespace NorroRa.Tests
{
    /// <summary>
    /// The host's calls into the stream authorization, against the signaling stand-in and
    /// the host stand-in.
    /// </summary>
    public class GoLiveTests
    {
        [Fact]
        public void GoLiveFetchesTheIngestAndSetsThePeakBitrate()
        {
            Channel channel = Ui.SavedChannel("alice_k1");
            using (NorroRaProps props = Ui.Open(channel))
            {
                StartStreamArgs args = new StartStreamArgs(channel);
                // A successful go-live sets RtmpUrl and PreferredRtmpUrl to the same FTL address
                // and writes the drop_ms and bv rtmp config values. It leaves no exception.
                Assert.True(props.StreamAuth.GetRtmp(args));

                Assert.Equal("ftl://localhost", channel.RtmpUrl);
                Assert.Equal("ftl://localhost", channel.PreferredRtmpUrl);
                Assert.Equal("8625", channel.GetRtmpConfig("drop_ms"));
                Assert.Equal("10000", channel.GetRtmpConfig("bv"));
                Assert.Null(args.Exception);
            }
        }

        [Fact]
        public void GoLiveWithoutASavedKeyAsksForIt()
        {
            Channel channel = Ui.SavedChannel("carol_k1");
            using (NorroRaProps props = Ui.Open(channel))
            {
                // The access token is cleared after the dialog opened. Going live then has no key
                // to send and must fail with the expired-or-invalid message, not call out.
                props.SetProfileData(props.ProfileId, "access_token", null);
                StartStreamArgs args = new StartStreamArgs(channel);

                Assert.False(props.StreamAuth.GetRtmp(args));
                Assert.Equal(props.GetLocalizedText("msgAuthExpiredOrInvalid"), args.Exception.Message);
            }
        }

        [Fact]
        public void GoLiveForAnUnknownUserOffersRetryAndIgnore()
        {
            Channel channel = Ui.SavedChannel("zed_k1");
            using (NorroRaProps props = Ui.Open(channel))
            {
                bool result = true;
                // Retry is answered first and Cancel second. That makes two identical boxes, one
                // per attempt, and no bv value written.
                var texts = Ui.Answering(() => result = props.StreamAuth.GetRtmp(new StartStreamArgs(channel)), "retryButton", "cancelButton");

                Assert.False(result);
                Assert.Equal(2, texts.Count);
                Assert.All(texts, t => Assert.Equal(props.GetLocalizedText("msgGoLiveNotActive"), t));
                Assert.Null(channel.GetRtmpConfig("bv"));
            }
        }

        [Fact]
        public void TooLittleBandwidthAsksToOpenTheChannelOrIgnore()
        {
            Channel channel = Ui.SavedChannel("alice_k1");
            using (NorroRaProps props = Ui.Open(channel))
            {
                // HOST_UPLINK_KBITS makes the host report this uplink. The finally resets it to
                // null, because the environment is shared by the whole test process.
                Environment.SetEnvironmentVariable("HOST_UPLINK_KBITS", "2000");
                try
                {
                    StartStreamArgs args = new StartStreamArgs(channel);
                    channel.Password = "secret";
                    // OK on the too-little-bandwidth box gives a HandledException, so the host
                    // shows nothing more. The test also expects the password to be cleared.
                    var texts = Ui.Answering(() => props.StreamAuth.GetRtmp(args), "okButton");
                    Assert.Equal(new[] { string.Format(props.GetLocalizedText("msgPeakBitrateNotEnough"), " \"Auto (best server)\"", 1500, 3000) }, texts);
                    Assert.IsType<HandledException>(args.Exception);
                    Assert.Equal("", channel.Password);

                    args = new StartStreamArgs(channel);
                    // Cancel, read as going ahead anyway, leaves no exception and writes a bv of
                    // "0".
                    Ui.Answering(() => props.StreamAuth.GetRtmp(args), "cancelButton");
                    Assert.Null(args.Exception);
                    Assert.Equal("0", channel.GetRtmpConfig("bv"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("HOST_UPLINK_KBITS", null);
                }
            }
        }

        [Fact]
        public void StopDuringTheSpeedTestCancelsOnlyThatRun()
        {
            AddinHost host = new AddinHost();
            Channel channel = Ui.SavedChannel("alice_k1");
            using (NorroRaProps props = Ui.Open(channel, host))
            {
                StartStreamArgs args = new StartStreamArgs(channel);
                bool result = true;
                // GetRtmp runs on its own thread, so this thread can call OnBeforeStreamStop while
                // the speed test is still running.
                Thread goLive = new Thread(() => result = props.StreamAuth.GetRtmp(args));
                goLive.Start();
                // Polls every 5 ms until the host reports a test running. It also stops if the
                // thread ends first, so a go-live that never reaches the test cannot hang the
                // loop.
                while (!IsTesting(host) && goLive.IsAlive)
                {
                    Thread.Sleep(5);
                }
                // Stopping here must end only that run: false, no exception and no bv. The next
                // GetRtmp call afterwards must succeed and write bv again.
                props.StreamAuth.OnBeforeStreamStop(args);
                goLive.Join();

                Assert.False(result);
                Assert.Null(args.Exception);
                Assert.Null(channel.GetRtmpConfig("bv"));

                Assert.True(props.StreamAuth.GetRtmp(new StartStreamArgs(channel)));
                Assert.Equal("10000", channel.GetRtmpConfig("bv"));
            }
        }

        /// <summary>
        /// Treats any return from GetBWStats as a speed test in progress and a COMException as
        /// none. The four values are only there to fill the ref parameters.
        /// </summary>
        static bool IsTesting(AddinHost host)
        {
            long a = 0, b = 0, c = 0, d = 0;
            try
            {
                host.GetBWStats(ref a, ref b, ref c, ref d);
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        [Fact]
        public void WithTheSignalingApiDownOkIsRefusedAndTheSpeedTestFails()
        {
            Channel channel = Ui.SavedChannel("alice_k1");
            Ui.Signaling(false);
            try
            {
                NorroRaProps props = null;
                // The port check once the dialog is shown, then OK's.
                var texts = Ui.Answering(() =>
                {
                    props = Ui.Open(channel);
                    Ui.Get<System.Windows.Forms.Button>(props, "btnOK").PerformClick();
                }, "okButton");
                // props is assigned inside the Answering lambda. Disposing it here covers the
                // dialog that was opened there.
                using (props)
                {
                    string portPrompt = string.Format("{0} can't be reached on port 443. Please check your firewall.", props.StreamAuth.ApiDomain);
                    Assert.Equal(new[] { portPrompt, portPrompt }, texts);
                    Assert.NotEqual(System.Windows.Forms.DialogResult.OK, props.DialogResult);

                    StartStreamArgs args = new StartStreamArgs(channel);
                    Assert.False(props.StreamAuth.GetRtmp(args));
                    // With signaling down, go-live falls back to the auto FTL URL and fails with
                    // the rejected-name message for the auto server.
                    Assert.Equal("ftl://auto", channel.RtmpUrl);
                    Assert.Equal(string.Format(props.GetLocalizedText("msgPublishRejectedDeniedBadName"), " \"Auto (best server)\""), args.Exception.Message);
                }
            }
            finally
            {
                Ui.Signaling(true);
            }
        }

        [Fact]
        public void IngestTestListsTheAutoIngest()
        {
            Channel channel = Ui.SavedChannel("alice_k1");
            using (NorroRaProps props = Ui.Open(channel))
            {
                string label = props.GetLocalizedText("AutoRTMPServer");
                StartStreamArgs args = new StartStreamArgs(channel);
                string log = Ui.Output(() => props.StreamAuth.OnBeforeGetBestLocationAsync(args));
                Assert.Equal(new Dictionary<string, string> { { label, "ftl://auto" } }, args.Ingests);
                // Output ending in a newline splits into one more part than it has lines. For
                // example, "a\nb\nc\n" gives four parts, so subtracting one counts 3 lines.
                Assert.Equal(3, log.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length - 1);

                // With FTL off, the auto entry takes the args' RtmpUrl when one is given. With
                // none given, the entry is removed, leaving Ingests empty.
                channel.SetRtmpConfig("useFtl", "0");
                args = new StartStreamArgs(channel) { RtmpUrl = "rtmp://ingest.example/live" };
                args.Ingests[label] = "dummy";
                props.StreamAuth.OnBeforeGetBestLocationAsync(args);
                Assert.Equal("rtmp://ingest.example/live", args.Ingests[label]);

                args = new StartStreamArgs(channel);
                args.Ingests[label] = "dummy";
                props.StreamAuth.OnBeforeGetBestLocationAsync(args);
                Assert.Empty(args.Ingests);

                // Auto-select is not reported even with FTL off. The preferred URL stays the auto
                // FTL one that opening set.
                Assert.False(props.StreamAuth.IsAutoSelectLocation(args));
                Assert.Equal("ftl://auto", channel.PreferredRtmpUrl);
            }
        }

        [Fact]
        public void MenuStateFollowsTheSavedKey()
        {
            using (NorroRaProps props = Ui.Open(Ui.SavedChannel(null)))
            {
                Assert.False(props.StreamAuth.CheckRtmp());
            }
            using (NorroRaProps props = Ui.Open(Ui.SavedChannel("alice_k4")))
            {
                Assert.True(props.StreamAuth.CheckRtmp());

                string rtmpUrl, streamName;
                // The out overload returns the auto FTL URL and the saved key. Its result is true
                // because neither is empty.
                Assert.True(props.StreamAuth.GetRtmp(out rtmpUrl, out streamName));
                Assert.Equal("ftl://auto", rtmpUrl);
                Assert.Equal("alice_k4", streamName);
            }
        }

        [Fact]
        public void ACertificateErrorIsReportedAndFailsTheRequest()
        {
            using (NorroRaProps props = Ui.Open(Ui.SavedChannel(null)))
            {
                var reported = new List<string>();
                Action<string, string, string> show = (message, title, icon) => reported.Add(message);
                // The handler is static, so it is removed in the finally. Otherwise it would keep
                // collecting reports in later tests.
                OAuthBase.ShowCertErrorHandler2 += show;
                try
                {
                    // The stand-in's certificate names signaling.service.example, not 127.0.0.1.
                    Assert.Throws<WebException>(() => Utils.GenerateHttpWebRequestResponse("https://127.0.0.1/api/v1/ingest/server/alice"));
                    Assert.Single(reported);
                }
                finally
                {
                    OAuthBase.ShowCertErrorHandler2 -= show;
                }
            }
        }
    }
}
