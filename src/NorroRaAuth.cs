using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

using SplitMediaLabs.Xsplit.AddinFramework;
using SplitMediaLabs.Xsplit.AddinFramework.Classes;
using SplitMediaLabs.StreamingSdk;
using NorroRa.ApiBase;
using XSplit.ControlLibrary;
using Utils = XSplit.ControlLibrary.Utils;

namespace NorroRa
{
  /// <summary>
  /// Stream authorization for the service. The stream key acts as the token, and the FTL bandwidth
  /// test runs before going live.
  /// </summary>
  class NorroRaAuth : StreamAuth
  {

    private string _apiDomain;

    public override string ApiDomain
    {
      get
      {
        if (string.IsNullOrEmpty(this._apiDomain))
        {
          Uri uri = new Uri("https://signaling.service.example/api/v1");
          this._apiDomain = uri.Host;
        }

        return this._apiDomain;
      }
    }

    /// <summary>
    /// Instances of Uri for every ingest option returned by the API
    /// </summary>
    public IDictionary<string, NorroRaIngest> Ingests = new Dictionary<string, NorroRaIngest>();

    NorroRaProps Parent;
    public NorroRaAuth(NorroRaProps parent) // my constructor method
    {
      Parent = parent;
      // With no Channel the token stays null, so HasSavedAuthorization is false until
      // authorization.
      SetTokenObject(Channel);
      OAuthBase.VerifyCertErrorHandler2 += new OAuthBase.VerifyCertErrorDelegate(VerifyCertError);
      OAuthBase.ShowCertErrorHandler2 += new Action<string, string, string>(ShowCertError);
    }

    internal void SetTokenObject(Channel channel)
    {
      if (channel != null)
      {
        this.access_token = new AccessToken()
        {
          userId = channel.Username,
          value = channel.StreamName
        };
      }
      else
      {
        this.access_token = null;
      }
    }

    internal void SetTokenObject(string streamKey)
    {
      if (string.IsNullOrEmpty(streamKey))
      {
        this.access_token = null;
      }
      else
      {
        // The user id is the part of the stream key before the first '_'. "abc_123" gives "abc"; a
        // key without '_' is used whole.
        string name = streamKey.Split('_')[0];
        this.access_token = new AccessToken()
        {
          userId = name,
          value = streamKey
        };
      }
    }

    ~NorroRaAuth() // destructor
    {
      Parent = null;
    }

    public void Dispose()
    {

      Parent = null;

    }

    /// <summary>
    /// Handler for CertError events; no message is shown
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    /// <param name="icon"></param>
    private void ShowCertError(string message, string title, string icon)
    {
    }

    /// <summary>
    /// Determine URLs that may have cert errors when verified from this current host
    /// </summary>
    /// <param name="url"></param>
    /// <param name="request"></param>
    /// <param name="usesFailoverAuth"></param>
    /// <returns></returns>
    private bool VerifyCertError(string url, HttpWebRequest request, out bool usesFailoverAuth)
    {
      // a certificate error is reported as an error for every URL, including the token URL
      usesFailoverAuth = false;
      return true;
    }

    public AccessToken access_token { get; private set; }

    /// <summary>
    /// Used to determine whether to show "Configure Account" or "Go Live"
    /// </summary>
    /// <returns></returns>
    public override bool CheckRtmp()
    {
      return HasSavedAuthorization;
    }

    internal bool HasSavedAuthorization
    {
      get { return this.access_token != null && !string.IsNullOrEmpty(this.access_token.value); }
    }

    internal bool CheckAuthorizationState()
    {
      // verify that you logged in
      return CheckAuthorizationState(Parent, Parent.Text);
    }

    internal bool CheckAuthorizationState(IWin32Window owner, string text)
    {
      if (!this.HasSavedAuthorization)
      {
        Parent.ShowError(owner, Parent.GetLocalizedText("msgAuthorizeRequired"), text);
        return false;
      }
      return true;
    }

    private static bool IsSecurityError(ApiException e)
    {
      if (e == null) { return false; }
      WebException webEx = e.InnerException as WebException;
      if (webEx == null) { return false; }

      // Only these three statuses count. A missing or non-WebException inner exception is not a
      // security error.
      return webEx.Status == WebExceptionStatus.TrustFailure
        || webEx.Status == WebExceptionStatus.SecureChannelFailure
        || webEx.Status == WebExceptionStatus.RequestProhibitedByProxy;

    }

    public override bool IsAutoSelectLocation(StartStreamArgs streamArgs)
    {
      return IsAutoSelectLocation(streamArgs.Channel);
    }

    /// <summary>
    /// If an individual class supports resolving the best location via an
    /// additional API call, implement this method and return true for the 
    /// ingests for which it would need to resolve.  If the API call fails,
    /// throw an exception of type ShowMessageException 
    /// </summary>
    /// <param name="channel"></param>
    private static bool IsAutoSelectLocation(Channel channel)
    {
      bool isAutoSelectLocationRaw = IsAutoSelectLocationRaw(channel);
      bool isAutoSelectLocation = true; // always use auto because we need to check the server.
      if (isAutoSelectLocationRaw && isAutoSelectLocation)
      {
        channel.PreferredRtmpUrl = "ftl://auto";
      }
      return isAutoSelectLocationRaw && !isAutoSelectLocation;
    }

    private static bool IsAutoSelectLocationRaw(Channel channel)
    {
      return string.IsNullOrEmpty(channel.PreferredRtmpUrl) 
          || channel.PreferredRtmpUrl == "dummy"
          || channel.PreferredRtmpUrl == "ftl://auto"
          || channel.RtmpUrl == "dummy";
    }

    public override void OnBeforeGetBestLocationAsync(StartStreamArgs streamArgs)
    {
      base.OnBeforeGetBestLocationAsync(streamArgs);

      // With useFtl set to "1", the ingest list is replaced by a single auto entry. Otherwise the
      // auto label is removed, then mapped to RtmpUrl when one is given.
      if (Channel.GetRtmpConfig("useFtl") == "1")
      {
        streamArgs.Ingests = new Dictionary<string, string> 
        {
          { Parent.AutoIngestLabel, "ftl://auto" }
        };
      }
      else
      {
        // remove auto option from ingest list
        streamArgs.IngestsRemove(Parent.AutoIngestLabel);

        if (string.IsNullOrEmpty(streamArgs.RtmpUrl))
        {
          streamArgs.IngestsRemove(Parent.AutoIngestLabel);
        }
        else
        {
          streamArgs.Ingests[Parent.AutoIngestLabel] = streamArgs.RtmpUrl;
        }
      }

      Parent.WriteLogLine(null); // new line
      Parent.WriteLogLine(string.Format("Ingest Test - {0}", NorroRaProps.MenuName));
      // assume it's auto mode
      Parent.WriteLogLine(Parent.GetLocalizedText("BwTester_Autosel"));
    }

    internal void DeauthorizeAndSave()
    {
      // Deauthorize clears the token first, so the profile is saved with null access_token and
      // uid.
      this.Deauthorize();
      this.SaveUserData();
      this.Username = null;
      this.access_token = null;
    }

    internal void Deauthorize()
    {
      this.access_token = null;
      this.Username = null;
    }

    internal void AuthorizeAndSave(IWin32Window caller)
    {
      // The token is rebuilt from the stream name typed in the parent. An empty stream name or
      // user id clears and saves instead.
      this.SetTokenObject(Parent.StreamName);
      if (this.access_token != null && !string.IsNullOrEmpty(this.access_token.userId))
      {
        // The key prefix becomes both the auth Username and the channel's Username.
        this.Username = this.Channel.Username = this.access_token.userId;
        this.SaveUserData();
      }
      else
      {
        this.DeauthorizeAndSave();
      }
    }

    public override bool GetRtmp(out string rtmpUrl, out string streamName)
    {
      streamName = this.Channel.StreamName;
      bool isAutoSelect = IsAutoSelectLocation(Channel);
      rtmpUrl = "ftl://auto";
      if (isAutoSelect && string.IsNullOrEmpty(rtmpUrl))
      {
        return false;
      }
      return !string.IsNullOrEmpty(rtmpUrl) && !string.IsNullOrEmpty(streamName);
    }

    /// <summary>
    /// Return Rtmp or ingest data based on whether it's auto or dedicated
    /// </summary>
    /// <param name="streamArgs"></param>
    public override bool GetRtmp(StartStreamArgs streamArgs)
    {
      bool retVal = true;
      bool authResetNeeded = false;
      // a stop cancels only the go-live that it interrupts
      streamStopSignaled = false;

      // An empty Username clears and saves the token, so the authorization check below fails.
      LoadTokenCredentials();
      if (!base.GetRtmp(streamArgs))
      {
        retVal = false;
      }
      // retrieving the Rtmp url and stream name would throw exceptions on REST calls, so that we prompt
      // login again;
      if (!HasSavedAuthorization)
      {
        streamArgs.Exception = new ShowMessageException(Parent.GetLocalizedText("msgAuthExpiredOrInvalid"));
        retVal = false;
        authResetNeeded = true;
      }

      Channel channel = streamArgs.Channel;

      if (!retVal)
      {
        if (authResetNeeded)
        {
          // The cleared password is part of the reset that comes with the expired-authorization
          // message.
          streamArgs.Channel.Password = null;
        }
        if (streamArgs.Exception == null)
        {
          // An empty HandledException is thrown to signal the host to call End() which will update the menu items accordingly.
          streamArgs.Exception = new HandledException("");
        }
        return false;
      }

      channel.RecordingFileType = "ftl";

      // specifying a specific ingest?
      if (!streamArgs.xsplitbwtest)
      {
        // AutoIngestName set here is what SetPeakBitrate quotes in its error messages.
        channel.PreferredRtmpUrl = channel.RtmpUrl = "ftl://auto";
        streamArgs.AutoIngestName = Parent.AutoIngestLabel;
        retVal = true;
      }

      if (retVal)
      {
        // The value is written with invariant culture. The default is 8625.
        channel.SetRtmpConfig("drop_ms", DropMsDefault.ToString(NumberFormatInfo.InvariantInfo));
      }

      // we always want to obtain the server each time as a final check right before going live
      string data = null;
      try
      {
        // access_token is non-null here, since HasSavedAuthorization passed above.
        data = SplitMediaLabs.Xsplit.AddinFramework.Utils.GenerateHttpWebRequestResponse(
          string.Concat("https://signaling.service.example/api/v1", "/ingest/server/", this.access_token.userId)
        );
        if (!string.IsNullOrEmpty(data))
        {
          // an error response is returned as JSON
          while (data.StartsWith("{"))
          {
            if (Parent.ShowError(
                      Parent.Host.CallFunction2("getmainform") as Form,
                      Parent.GetLocalizedText("msgGoLiveNotActive"),
                      this.Channel.DisplayName,
                      MessageBoxButtons.RetryCancel, "cancelButton=Ignore",
                      MessageBoxIcon.Exclamation, DialogResult.Cancel) == DialogResult.Cancel)
            {
              return false;
            }
            // Retry if it's an error response
            data = SplitMediaLabs.Xsplit.AddinFramework.Utils.GenerateHttpWebRequestResponse(
              string.Concat("https://signaling.service.example/api/v1", "/ingest/server/", this.access_token.userId)
            );
          }
          channel.PreferredRtmpUrl = channel.RtmpUrl = "ftl://" + data;
        }
      }
      catch
      {
        // Any failure of the request is only logged. Going live continues with the URL already set
        // on the channel.
        Utility.WriteToDebugView(data, "devdebug");
      }

      // The bandwidth test runs only when every earlier step succeeded.
      return retVal && SetPeakBitrate(streamArgs);
    }

    /// <summary>
    /// Query Xsplit core for conditions and do the bandwidth test for the FTL protocol.
    /// 
    /// Success condition:
    /// 1. up to FtlConnectionTimeoutMs, there must be connection and publish response.
    ///    the two are independent but we have to wait for either anyway until the end
    /// 2. bandwidth test results must be obtained within FtlSpeedTestMaxDurationMs
    /// 3. bandwidth result must be nonzero
    /// </summary>
    /// <param name="streamArgs"></param>
    /// <returns></returns>
    private bool SetPeakBitrate(StartStreamArgs streamArgs)
    {
      Channel channel = streamArgs.Channel;
      if (channel.RecordingFileType != "ftl")
      {
        // Only FTL needs this
        return true;
      }

      bool connRejected = false;
      bool connSuccess = false;
      bool pubStart = false;
      bool pubRejected = false;

      // The log callback only ever sets these flags to true. The polling loops below read
      // connRejected and pubRejected to stop early.
      Action<string> logParser = delegate(string cmd)
      {
        Utility.WriteToDebugView(cmd, "devdebug");

        if (Regex.IsMatch(cmd, BroadcastConnectFailedPattern,
                          RegexOptions.IgnoreCase))
        {
          connRejected = true;
        }
        if (Regex.IsMatch(cmd, NetConnectionConnectSuccess,
                          RegexOptions.IgnoreCase))
        {
          connSuccess = true;
        }
        if (Regex.IsMatch(cmd, NetStreamPublishStart,
                          RegexOptions.IgnoreCase))
        {
          pubStart = true;
        }
        if (Regex.IsMatch(cmd, NetStreamPublishRejected,
                          RegexOptions.IgnoreCase))
        {
          pubRejected = true;
        }
      };

      IAddinHost host = Parent.Host;
      Stopwatch timer = new Stopwatch();
      long avgSendBytesPerSec = 0;

      var maxBitrate = channel.MaxBitrate;
      var abitRate = channel.ABitRate;
      var prevUrl = channel.PreferredRtmpUrl;
      var plainUrl = string.IsNullOrEmpty(streamArgs.AutoIngestUrl) ? channel.PreferredRtmpUrl : streamArgs.AutoIngestUrl;
      var prettyName = string.IsNullOrEmpty(streamArgs.AutoIngestName) ? "" : string.Format(" \"{0}\"", streamArgs.AutoIngestName);

      StringBuilder sb = new StringBuilder();
      // The URI must be absolute, or the constructor throws. That happens before PreferredRtmpUrl
      // is changed, so the channel is left untouched.
      sb.AppendFormat("ftl://{0}", new Uri(plainUrl).Host);
      sb.AppendFormat("|{0}", channel.StreamName);
      sb.AppendFormat("|XSplit Broadcaster|{0}", SplitMediaLabs.Xsplit.AddinFramework.Utils.AssemblyFileVersion);

      channel.PreferredRtmpUrl = sb.ToString();

      bool retVal = true;
      bool resultConfirmed = false;
      try
      {
        double totalKbps;
        int parsedKbits;
        int parsedAKbits;

        // audio bitrate must be 0 for FTL.
        channel.ABitRate = "0";
        // A parse failure leaves 0. "2500k" parses as 2500.
        int.TryParse(maxBitrate.Replace("k", ""), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out parsedKbits);
        int.TryParse(abitRate.Replace("k", ""), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out parsedAKbits);

        parsedAKbits = Parent.GetKbitAudio(parsedAKbits);

        // The maximum speed that FTL generally accepts
        totalKbps = Math.Ceiling((parsedKbits + parsedAKbits) * (float)FtlPeakBitrateFactor);
        // set bandwidth test as a little higher than max bitrate
        channel.MaxBitrate = (ObeyFtlSpeedTestLimit ? FtlSpeedTestKilobits : Math.Max(FtlSpeedTestKilobits, totalKbps)).ToString(NumberFormatInfo.InvariantInfo);

        Utils.WriteToDebugView(string.Format("Running speed test: sending {0}", channel.MaxBitrate));

        host.StartBWTest(streamArgs, logParser);

        timer.Start();

        int pollPos = FtlConnectionPollMs;

        // The connection is supposed to be connected and published within the timeout
        // otherwise, it signals a connection error most likely due to the 2nd-level connection
        // was not given approval to stream
        while (!(streamStopSignaled || pubRejected || connRejected))
        {
          // timer could be out of sync with the callbacks
          var elapsed = timer.ElapsedMilliseconds;

          if (elapsed >= pollPos || elapsed >= FtlConnectionTimeoutMs)
          {
            if (GetBwStats(host, out avgSendBytesPerSec))
            {
              resultConfirmed = true;
              Utils.WriteToDebugView("Connected");
              break;
            }
            else if (elapsed >= FtlConnectionTimeoutMs)
            {
              break;
            }
            pollPos += FtlConnectionPollMs;
            Utils.WriteToDebugView("Waiting for connection");

          }
        }
        timer.Stop();

        if (streamStopSignaled)
        {
          // canceled by menu stop, don't show any errors 
          return false;
        }

        // A missing stats result gets the same user message as a rejection. Only the debug log
        // tells them apart.
        if (pubRejected || connRejected || !resultConfirmed)
        {
          Utils.WriteToDebugView(pubRejected ? "Publish rejected" : connRejected ? "Connection rejected" : "Failed to get stats");
          streamArgs.Exception = new ShowMessageException(
            string.Format(Parent.GetLocalizedText("msgPublishRejectedDeniedBadName"), prettyName)
          );
          return false;
        }

        float measuredKbps = 0;

        // Restarting makes the speed test time count from the confirmed connection, not from the
        // start of the bandwidth test.
        timer.Restart();

        long elapsedMs = 0;

        // Continue querying result until timeout limit or when we have at least
        // obtained the paddedTotal 
        int testCountMs = FtlSpeedTestDurationMs;
        Utils.WriteToDebugView(string.Format("Running speed test for {0}ms", testCountMs));
        // The first stats read comes at FtlSpeedTestDurationMs (2000 by default), then every
        // FtlSpeedTestPollMs (1000). The test stops once measuredKbps reaches totalKbps or elapsed
        // time reaches FtlSpeedTestMaxDurationMs (7000). A failed read keeps the previous
        // measurement.
        do
        {
          if (streamStopSignaled) { break; }

          // timer could be out of sync with the callbacks
          elapsedMs = timer.ElapsedMilliseconds;

          if (elapsedMs >= testCountMs)
          {
            // otherwise, get newer result
            if (GetBwStats(host, out avgSendBytesPerSec))
            {
              resultConfirmed = true;
              // Converts bytes per second to kilobits per second: 400000 B/s gives 3200 kbps.
              measuredKbps = avgSendBytesPerSec / 1000f * 8;
            }

            // sensible value, stop
            if (measuredKbps >= totalKbps)
            {
              break;
            }
            testCountMs += FtlSpeedTestPollMs;
            Utils.WriteToDebugView(string.Format("Extending speed test to {0}ms", testCountMs));
          }
        } while (elapsedMs < FtlSpeedTestMaxDurationMs);
        timer.Stop();

        if (streamStopSignaled)
        {
          // canceled by menu stop, don't show any errors 
          return false;
        }
        Utils.WriteToDebugView(string.Format("Measured bandwidth is {0}, padded data rate is {1}", measuredKbps, totalKbps));

        // We must get at least a nonzero value, otherwise the connection is to be dropped every 
        // 30 seconds or so, validated through actual tests
        if (measuredKbps == 0)
        {
          streamArgs.Exception = new ShowMessageException(
            string.Format(Parent.GetLocalizedText("msgPublishRejectedDeniedBadName"), prettyName)
          );
          return false;
        }

        // Round down to the nearest 100. Note that max speed is very much allowed because we are
        // dropping audio.
        double peakBitrate = Math.Floor(((measuredKbps / (float)FtlPeakBitrateFactor) - parsedAKbits)
                                   / FtlSuggestedVideoBitrateRoundDigit) * FtlSuggestedVideoBitrateRoundDigit;

        if (peakBitrate >= parsedKbits)
        {
          Utils.WriteToDebugView(string.Format("Setting peak bitrate to {0}", measuredKbps));
          // bv takes the raw measured rate, not the rounded peakBitrate. In the example above that
          // is 3200.
          channel.SetRtmpConfig("bv", measuredKbps.ToString(NumberFormatInfo.InvariantInfo));
        }
        else
        {
          // Don't allow going live at such low bitrate which stream would fail as a main stream, or
          // as a continuation after reconnect
          if (Parent.ShowError(
                    host.CallFunction2("getmainform") as Form,
                    string.Format(Parent.GetLocalizedText("msgPeakBitrateNotEnough"), prettyName, peakBitrate, parsedKbits),
                    channel.DisplayName,
                    MessageBoxButtons.OKCancel, "cancelButton=Ignore",
                    MessageBoxIcon.Exclamation, DialogResult.Cancel) == DialogResult.OK)
          {
            streamArgs.Exception = new HandledException("ignore error, open channel window");
            channel.Password = "";
          }
          else
          {
            Utils.WriteToDebugView("Setting peak bitrate to 0");
            channel.SetRtmpConfig("bv", "0");
          }
          retVal = true;
        }
      }
      finally
      {
        // StopBWTest is called only if stats were read at least once. The finally block always
        // restores the bitrates and preferred URL, including on the early returns above.
        if (resultConfirmed)
        {
          host.StopBWTest();
        }
        channel.MaxBitrate = maxBitrate;
        channel.ABitRate = abitRate;
        channel.PreferredRtmpUrl = prevUrl;
      }
      return retVal;
    }

    /// <summary>
    /// Returns true whenever the host call succeeds, even if the rates are zero. Only a
    /// COMException is caught; other exceptions propagate.
    /// </summary>
    private static bool GetBwStats(IAddinHost host, out long avgSendBytesPerSec)
    {
      bool retVal = false;
      long slowRetryCount = 0;
      long lastSendBytesPerSec = 0;
      long totalFramesRetried = 0;
      avgSendBytesPerSec = 0;

      try
      {
        host.GetBWStats(ref slowRetryCount, ref lastSendBytesPerSec, ref totalFramesRetried, ref avgSendBytesPerSec);
        Utility.WriteToDebugView(string.Format("[BwTester2]GetStats LastSendBytesPerSec={0} :: AvgSendBytesPerSec={1}", lastSendBytesPerSec, avgSendBytesPerSec));
        retVal = true;
      }
      catch (COMException)
      {
        // we'll get a COM error if the BW test isn't running yet or has ended
        Utility.WriteToDebugView("[BwTester2]GetStats COM error");
      }
      return retVal;
    }

    internal void LoadTokenCredentials()
    {
      if (string.IsNullOrEmpty(this.Username))
      {
        this.DeauthorizeAndSave();
        return;
      }

      Utility.WriteToDebugView(
        string.Format(
          "Loading {0} profile for user: {1}",
          NorroRaProps.ServiceName,
          this.Username
        )
      );

      if (this.access_token == null) { this.access_token = new AccessToken(); }
      // Values missing from the profile may be null, which makes HasSavedAuthorization false.
      this.access_token.value = Parent.GetProfileData<string>(Parent.ProfileId, "access_token");
      this.access_token.userId = Parent.GetProfileData<string>(Parent.ProfileId, "uid");
    }


    internal void SaveUserData()
    {
      object access = null, userId = null;
      if (this.access_token != null)
      {
        access = this.access_token.value;
        if (this.access_token.userId != null)
        {
          // Only the prefix before the first '_' is stored as uid, matching
          // SetTokenObject(string).
          userId = this.access_token.userId.Split('_')[0];
        }
      }

      Utility.WriteToDebugView(
        string.Format(
          "Saving {0} profile for user: {1}",
          NorroRaProps.ServiceName,
          this.Username
        )
      );

      Parent.SetProfileData(Parent.ProfileId, "access_token", access);
      Parent.SetProfileData(Parent.ProfileId, "uid", userId);
    }

    internal static decimal FtlMaxVbitrate
    {
      // Each setting is read from config once and cached in its backing field. Example: the
      // default here is 0.8 * 10000 = 8000.
      get { return ftlMaxVbitrate ?? (ftlMaxVbitrate =
        StaticClass.CheckConfig("FTLMAXVBITRATE", "ftlmaxvbitrate", FtlSpeedTestKilobits * 0.8M)).Value; }
    }


    private static int FtlConnectionTimeoutMs
    {
      get { return ftlConnectionTimeoutMs ?? (ftlConnectionTimeoutMs =
        StaticClass.CheckConfig("FTLCONNTIMEMS", "ftlconntimems", 5000)).Value; }
    }

    private static int FtlConnectionPollMs
    {
      get { return ftlConnectionPollMs ?? (ftlConnectionPollMs =
        StaticClass.CheckConfig("FTLCONNPOLLMS", "ftlconnpollms", 1000)).Value; }
    }

    private static int FtlSpeedTestDurationMs
    {
      get { return ftlSpeedTestDurationMs ?? (ftlSpeedTestDurationMs =
        StaticClass.CheckConfig("FTLSPEEDTESTDURMS", "ftlspeedtestdurms", 2000)).Value; }
    }
    
    private static int FtlSpeedTestPollMs
    {
      get { return ftlSpeedTestPollMs ?? (ftlSpeedTestPollMs =
        StaticClass.CheckConfig("FTLSPEEDTESTPOLLMS", "ftlspeedtestpollms", 1000)).Value; }
    }

    private static int FtlSpeedTestMaxDurationMs
    {
      get { return ftlSpeedTestMaxDurationMs ?? (ftlSpeedTestMaxDurationMs =
        StaticClass.CheckConfig("FTLSPEEDTESTMAXDURMS", "ftlspeedtestmaxdurms", 7000)).Value; }
    }

    internal static int FtlSpeedTestKilobits
    {
      get
      {
        if (ftlSpeedTestKilobits == null)
        {
          // FTLMAXKBPS takes precedence. int.MinValue marks it as absent, and then
          // FTLSPEEDTESTKBITS applies with 10000 as the default.
          ftlSpeedTestKilobits = StaticClass.CheckConfig("FTLMAXKBPS", "ftlmaxkbps", int.MinValue);
          if (ftlSpeedTestKilobits == int.MinValue)
          {
            ftlSpeedTestKilobits = StaticClass.CheckConfig("FTLSPEEDTESTKBITS", "ftlspeedtestkbits", 10000);
          }
        }

        return ftlSpeedTestKilobits.Value;
      }
    }

    private static bool ObeyFtlSpeedTestLimit
    {
      get { return obeyFtlSpeedTestLimit ?? (obeyFtlSpeedTestLimit =
        StaticClass.CheckConfig("OBEYFTLSPEEDTESTLIMIT", "obeyftlspeedtestlimit", true)).Value; }
    }

    private static decimal FtlPeakBitrateFactor
    {
      get { return ftlPeakBitrateFactor ?? (ftlPeakBitrateFactor =
        StaticClass.CheckConfig("FTLPEAKBITRATEFACTOR", "ftlpeakbitratefactor", 1.2M)).Value; }
    }

    internal static uint DropMsDefault
    {
      get { return dropMsDefault ?? (dropMsDefault =
        StaticClass.CheckConfig("DROP_MS", "drop_ms", 8625U)).Value; }
    }

    /// <summary>
    /// The cache field is an instance field, so each instance reads the config once.
    /// </summary>
    public ushort FtlSuggestedVideoBitrateRoundDigit
    {
      get { return ftlSuggestedVideoBitrateRoundDigit ?? (ftlSuggestedVideoBitrateRoundDigit =
        StaticClass.CheckConfig("FTLSUGGVIDBRROUNDDIGIT", "ftlsuggvidbrrounddigit", (ushort)100)).Value; }
    }

    /// <summary>
    /// OnBeforeStreamStop sets this while the polling loops read it. volatile makes each loop check
    /// see the current value.
    /// </summary>
    private volatile bool streamStopSignaled;
    private const string BroadcastConnectFailedPattern = @"NetConnection.Connect.(Rejected|Failed)";
    private const string NetConnectionConnectSuccess = @"NetConnection.Connect.Success";
    private const string NetStreamPublishStart = @"NetStream.Publish.Start";
    private const string NetStreamPublishRejected = @"NetStream.Publish.(Rejected|Denied|BadName)";

    public override void OnBeforeStreamStop(StartStreamArgs streamArgs)
    {
      // The flag is set before the base call, so the polling loops see the stop as early as
      // possible.
      streamStopSignaled = true;
      base.OnBeforeStreamStop(streamArgs);
    }

    static private decimal? ftlMaxVbitrate;
    private decimal RtmpMaxVbitrate;
    static private int? ftlConnectionTimeoutMs;
    static private int? ftlConnectionPollMs;
    static private int? ftlSpeedTestDurationMs;
    static private int? ftlSpeedTestPollMs;
    static private int? ftlSpeedTestMaxDurationMs;
    static private int? ftlSpeedTestKilobits;
    static private bool? obeyFtlSpeedTestLimit;
    static private decimal? ftlPeakBitrateFactor;
    static private uint? dropMsDefault;
    private ushort? ftlSuggestedVideoBitrateRoundDigit;

    private void ShowMessage(Form parent, string message)
    {
      // Runs on the parent's UI thread. The message is shown only if CheckPort443Int(true) returns
      // true.
      this.Parent.BeginInvoke((System.Action)delegate()
      {
        if (this.Parent.CheckPort443Int(true))
        {
          frmMessageBox.Show(parent, message, parent.Text);
        }
      });
    }


  }
}
