// Stand-in for the broadcaster host's SDK: the channel properties form that a plug-in's dialog derives
// from, with the controls, hooks and services the plug-in uses. The real SDK can't be had; see README.md.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;

using SplitMediaLabs.Xsplit.AddinFramework.Classes;
using SplitMediaLabs.StreamingSdk;
using XSplit.ControlLibrary;

namespace SplitMediaLabs.Xsplit.AddinFramework
{
    /// <summary>
    /// The channel properties form: account, encoder and network settings, OK / Cancel.
    /// </summary>
    public class ChannelPropsForm1 : Form
    {
        private static readonly Dictionary<string, object> ProfileData = new Dictionary<string, object>();

        private static readonly Dictionary<string, string> LocalizedTexts = new Dictionary<string, string>
        {
            { "AutoRTMPServer", "Auto (best server)" },
            { "BwTester_Autosel", "Selecting the best server automatically" },
            { "lblNVExtra_WithData", "Custom encoder settings" },
            { "lblNVExtra_NoData", "No custom encoder settings" },
            { "msgAuthorizeRequired", "Please enter your stream key." },
            { "msgAuthExpiredOrInvalid", "Your stream key is missing or no longer valid. Please enter it again." },
            { "msgGoLiveNotActive", "Your channel can't go live right now." },
            { "msgPublishRejectedDeniedBadName", "The ingest server{0} did not accept the stream." },
            { "msgPeakBitrateNotEnough", "The bandwidth to the ingest server{0} allows {1} kbps, less than the channel's {2} kbps." },
            { "msgVcodecNotSupportedForFtl", "This video encoder can't stream over FTL." },
        };

        private static readonly string[] VideoCodecs = { "libx264ext", "libh264nvext", "libh264qs2ext", "libh264vce2ext", "libh264aver", "libhevcnvext" };
        private static readonly string[] VideoCodecNames = { "x264", "NVIDIA NVENC", "Intel Quick Sync", "AMD VCE", "AVerMedia H.264", "NVIDIA NVENC HEVC" };

        private Channel _channel;
        private StreamAuth _streamAuth;
        private Channel _channelDefaults2;
        private string[] _customPreset;

        protected GroupBox grpChannelCustom, grpChannel, grpVideoEncoding, grpAudioEncoding, grpNetworkConnection;
        protected PictureBox pictureBox1, pictureBox2, pbMultitrack;
        protected Panel pnlBwTest, pnlNConfigure, pnlNExtra, pnlNBuffer, pnlNResolution, pnlNPreset, pnlNMaxKeyint, pnlNQuality, pnlStrictCBR, pnlNFPS, pnlMainBorder;
        protected FlowLayoutPanel flpStreamDelay, flpMultitrack;
        protected NumericUpDown numMaxBitrate, numMaxBitrate2, numStreamDelay;
        protected TextBox txtName, txtLink, txtDescription, txtStreamName, txtRtmpUrl, txtUsername, txtPassword;
        protected Label lblStreamName, lblIngest, lblStreamChannel, lblLivePassword, lblChannel, lblLiveUsername, lblVersion, lblStreamDelay, lblNVPreset, lblNVExtra;
        protected ComboBox cboIngest, cboStreamChannel, cboCodec, cboMode, cboAudioCodec;
        protected CheckBox chkRecordStream, chkStreamDelay;
        protected Button btnOK, btnCancel, btnDeleteChannel;
        protected LinkLabel lnkSignUpHere, lblTestBW;

        protected string _serviceName;
        protected string _preset;
        protected string vCodecKey = "";
        protected bool isHw, isVCE2, isVceHevc, isNV2, isNVHevc, isQS2, isQS2Hevc;
        protected bool isDataBindingCodecList;
        protected bool programmaticChange;
        protected bool devDebug, pvDebug;

        public ChannelPropsForm1()
        {
            this.grpChannelCustom = new GroupBox { Text = "Custom channel", Visible = false };
            this.grpChannel = new GroupBox { Text = "Account", Location = new Point(71, 12) };
            this.grpVideoEncoding = new GroupBox { Text = "Video", Size = new Size(519, 78) };
            this.grpAudioEncoding = new GroupBox { Text = "Audio", Size = new Size(519, 48) };
            this.grpNetworkConnection = new GroupBox { Text = "Network", Size = new Size(519, 48) };
            this.pictureBox1 = new PictureBox();
            this.pictureBox2 = new PictureBox { Visible = false };
            this.pbMultitrack = new PictureBox { Size = new Size(16, 16) };
            this.pnlBwTest = new Panel();
            this.pnlMainBorder = new Panel { Location = new Point(68, 8), BorderStyle = BorderStyle.FixedSingle };
            this.pnlNConfigure = new Panel { Location = new Point(5, 46), Size = new Size(0, 0) };
            this.pnlNExtra = new Panel { Location = new Point(260, 46), Size = new Size(250, 21) };
            this.pnlNBuffer = new Panel();
            this.pnlNResolution = new Panel();
            this.pnlNPreset = new Panel { Location = new Point(150, 46), Size = new Size(100, 21) };
            this.pnlNMaxKeyint = new Panel();
            this.pnlNQuality = new Panel();
            this.pnlStrictCBR = new Panel();
            this.pnlNFPS = new Panel();
            this.flpStreamDelay = new FlowLayoutPanel();
            this.flpMultitrack = new FlowLayoutPanel { Size = new Size(200, 20) };
            this.numMaxBitrate = new NumericUpDown { Maximum = 100000, Location = new Point(360, 18), Size = new Size(80, 21) };
            this.numMaxBitrate2 = new NumericUpDown { Maximum = 100000, Visible = false };
            this.numStreamDelay = new NumericUpDown();
            this.txtName = new TextBox();
            this.txtLink = new TextBox();
            this.txtDescription = new TextBox();
            this.txtStreamName = new TextBox();
            this.txtRtmpUrl = new TextBox();
            this.txtUsername = new TextBox();
            this.txtPassword = new TextBox { UseSystemPasswordChar = true };
            this.lblStreamName = new Label { Text = "Stream name:" };
            this.lblIngest = new Label { Text = "Ingest:" };
            this.lblStreamChannel = new Label { Text = "Channel:" };
            this.lblLivePassword = new Label { Text = "Password:" };
            this.lblChannel = new Label { Visible = false };
            this.lblLiveUsername = new Label { Text = "Username:", Location = new Point(5, 18), TextAlign = ContentAlignment.MiddleLeft };
            this.lblVersion = new Label { Text = Utils.AssemblyFileVersion, AutoSize = true };
            this.lblStreamDelay = new Label { Text = "seconds" };
            this.lblNVPreset = new Label { Text = "fast", Dock = DockStyle.Fill };
            this.lblNVExtra = new Label { Dock = DockStyle.Fill };
            this.cboIngest = new ComboBox();
            this.cboStreamChannel = new ComboBox();
            this.cboCodec = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(5, 18), Size = new Size(200, 21) };
            this.cboMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(210, 18), Size = new Size(80, 21) };
            this.cboAudioCodec = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(5, 18), Size = new Size(200, 21) };
            this.chkRecordStream = new CheckBox { Text = "Record the stream", AutoSize = true };
            this.chkStreamDelay = new CheckBox { Text = "Delay the stream", AutoSize = true };
            this.btnOK = new Button { Text = "OK" };
            this.btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            this.btnDeleteChannel = new Button { Text = "Delete", Visible = false };
            this.lnkSignUpHere = new LinkLabel();
            this.lblTestBW = new LinkLabel { Text = "Test bandwidth", Dock = DockStyle.Fill };

            this.grpChannelCustom.Controls.AddRange(new Control[] { this.txtName, this.lblStreamName, this.txtLink, this.txtDescription, this.txtStreamName, this.txtRtmpUrl });
            this.grpChannel.Controls.AddRange(new Control[] { this.txtUsername, this.lblIngest, this.txtPassword, this.lblStreamChannel, this.lblLivePassword, this.lblChannel, this.cboStreamChannel, this.cboIngest, this.pnlBwTest, this.lblLiveUsername });
            this.pnlBwTest.Controls.Add(this.lblTestBW);
            this.pnlNPreset.Controls.Add(this.lblNVPreset);
            this.pnlNExtra.Controls.Add(this.lblNVExtra);
            this.grpVideoEncoding.Controls.AddRange(new Control[] { this.cboCodec, this.cboMode, this.numMaxBitrate, this.numMaxBitrate2, this.pnlNConfigure, this.pnlNExtra, this.pnlNBuffer, this.pnlNResolution, this.pnlNPreset, this.pnlNMaxKeyint, this.pnlNQuality, this.pnlStrictCBR, this.pnlNFPS, this.pictureBox2 });
            this.grpAudioEncoding.Controls.Add(this.cboAudioCodec);
            this.flpStreamDelay.Controls.AddRange(new Control[] { this.chkStreamDelay, this.numStreamDelay, this.lblStreamDelay });
            this.flpMultitrack.Controls.Add(this.pbMultitrack);
            this.Controls.AddRange(new Control[] { this.grpChannelCustom, this.grpChannel, this.grpVideoEncoding, this.grpAudioEncoding, this.grpNetworkConnection, this.pictureBox1, this.chkRecordStream, this.btnOK, this.btnCancel, this.btnDeleteChannel, this.lnkSignUpHere, this.lblVersion, this.flpStreamDelay, this.flpMultitrack, this.pnlMainBorder });
            this.cboMode.Items.AddRange(new object[] { "CBR", "VBR" });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;

            this.btnOK.Click += this.btnOK_Click;
            this.cboCodec.SelectedIndexChanged += this.cboCodec_SelectedIndexChanged;
            this.lblTestBW.LinkClicked += delegate { this.TestBandwidth(); };
            this.txtUsername.Validated += this.txtUsername_Validated;
            this.txtUsername.TextChanged += this.txtUsername_TextChanged;
        }

        public virtual Guid _serviceId
        {
            get { return Guid.Empty; }
        }

        public IAddinHost Host { get; set; }

        /// <summary>The channel being edited; setting it hands it, and its user name, to the StreamAuth.</summary>
        public Channel Channel
        {
            get { return this._channel; }
            set
            {
                this._channel = value;
                this.HandChannelToStreamAuth();
            }
        }

        /// <summary>The channel's authorization; setting it hands it the channel and its user name.</summary>
        public StreamAuth StreamAuth
        {
            get { return this._streamAuth; }
            set
            {
                this._streamAuth = value;
                this.HandChannelToStreamAuth();
            }
        }

        private void HandChannelToStreamAuth()
        {
            if (this._streamAuth != null)
            {
                this._streamAuth.Channel = this._channel;
                this._streamAuth.Username = this._channel == null ? null : this._channel.Username;
            }
        }

        public bool RequiresLogin { get; set; }
        public bool SelectFlashUserAgent { get; set; }

        public string SignUpLinkText
        {
            get { return this.lnkSignUpHere.Text; }
            set { this.lnkSignUpHere.Text = value; }
        }

        public string SignUpLinkUrl
        {
            get { return (string)this.lnkSignUpHere.Tag; }
            set { this.lnkSignUpHere.Tag = value; }
        }

        public virtual string ProfileId
        {
            get { return this._serviceId.ToString("N"); }
        }

        public virtual bool OpusEnabled { get; protected set; }

        protected virtual bool UseKbitAudioRate
        {
            get { return false; }
        }

        /// <summary>The new channel's settings.</summary>
        protected Channel ChannelDefaults2
        {
            get
            {
                return this._channelDefaults2 ?? (this._channelDefaults2 = new Channel
                {
                    VCodec = VideoCodecs[0],
                    CodecCommands = "ex:profile:main",
                });
            }
        }

        public string GetLocalizedText(string key)
        {
            string text;
            return LocalizedTexts.TryGetValue(key, out text) ? text : key;
        }

        public T GetProfileData<T>(string profileId, string key)
        {
            object value;
            return ProfileData.TryGetValue(profileId + "|" + key, out value) && value != null ? (T)value : default(T);
        }

        public void SetProfileData(string profileId, string key, object value)
        {
            ProfileData[profileId + "|" + key] = value;
        }

        /// <summary>Writes a line of the bandwidth-test log.</summary>
        public void WriteLogLine(string line)
        {
            Console.WriteLine(line ?? "");
        }

        protected override void OnLoad(EventArgs e)
        {
            this.isDataBindingCodecList = true;
            this.cboCodec.DisplayMember = "Value";
            this.cboCodec.ValueMember = "Key";
            this.cboCodec.DataSource = VideoCodecs.Select((k, i) => new KeyValuePair<string, string>(k, VideoCodecNames[i])).ToList();
            this.isDataBindingCodecList = false;

            List<KeyValuePair<string, string>> audioCodecs = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("libw7aac", "AAC") };
            if (this.OpusEnabled)
            {
                audioCodecs.Add(new KeyValuePair<string, string>("libopus", "Opus"));
            }
            this.cboAudioCodec.DisplayMember = "Value";
            this.cboAudioCodec.ValueMember = "Key";
            this.cboAudioCodec.DataSource = audioCodecs;
            this.cboAudioCodec.DrawMode = DrawMode.OwnerDrawFixed;
            this.cboAudioCodec.DrawItem += this.PresetComboBox_DrawItem;
            this.cboAudioCodec.DropDownClosed += this.PresetComboBox_DropDownClosed;

            bool isAdding = string.IsNullOrEmpty(this.Channel.Name);
            this.SetVideoCodecValueSafe(this.cboCodec, string.IsNullOrEmpty(this.Channel.VCodec) ? this.ChannelDefaults2.VCodec : this.Channel.VCodec, true);
            this.OnBeforeFixChannelSettings(!isAdding, isAdding);
            this.SetChannelToUi();
            base.OnLoad(e);
        }

        protected virtual void OnBeforeFixChannelSettings(bool isEditing, bool isAdding)
        {
        }

        /// <summary>Copies user, key, codec and bitrate into the controls, and each codec's preset.</summary>
        protected virtual void SetChannelToUi()
        {
            this.txtUsername.Text = this.Channel.Username;
            this.txtStreamName.Text = this.Channel.StreamName;
            this.SetVideoCodecValueSafe(this.cboCodec, this.Channel.VCodec, true);
            this.numMaxBitrate.Value = decimal.Parse(this.Channel.MaxBitrate, CultureInfo.InvariantCulture);
            this._customPreset = VideoCodecs.Select(k => k == this.Channel.VCodec ? this.Channel.CodecCommands : this.ChannelDefaults2.CodecCommands).ToArray();
        }

        /// <summary>Selects the codec in the combo; when it is not listed, the first one if asked.</summary>
        protected void SetVideoCodecValueSafe(ComboBox comboBox, string vcodec, bool selectFirstIfMissing)
        {
            int index = Array.IndexOf(VideoCodecs, vcodec);
            if (index >= 0 || selectFirstIfMissing)
            {
                comboBox.SelectedIndex = Math.Max(index, 0);
            }
        }

        private void cboCodec_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cboCodec.SelectedIndex < 0)
            {
                return;
            }
            this.vCodecKey = VideoCodecs[this.cboCodec.SelectedIndex];
            this.isHw = this.vCodecKey.StartsWith("libh264aver");
            this.isVCE2 = this.vCodecKey.StartsWith("libh264vce2ext");
            this.isVceHevc = this.vCodecKey.StartsWith("libhevcvce2ext");
            this.isNV2 = this.vCodecKey.StartsWith("libh264nvext");
            this.isNVHevc = this.vCodecKey.StartsWith("libhevcnvext");
            this.isQS2 = this.vCodecKey.StartsWith("libh264qs2ext");
            this.isQS2Hevc = this.vCodecKey.StartsWith("libhevcqs2ext");
            if (!this.isDataBindingCodecList)
            {
                this.Channel.VCodec = this.vCodecKey;
            }
        }

        /// <summary>The codec combo under the name the codec events use.</summary>
        protected ComboBox cboCodec1
        {
            get { return this.cboCodec; }
        }

        protected void PresetComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            e.DrawBackground();
            if (e.Index >= 0)
            {
                TextRenderer.DrawText(e.Graphics, comboBox.GetItemText(comboBox.Items[e.Index]), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.Left);
            }
            e.DrawFocusRectangle();
        }

        protected void PresetComboBox_DropDownClosed(object sender, EventArgs e)
        {
            this.ActiveControl = this.btnOK;
        }

        protected void txtUsername_Validated(object sender, EventArgs e)
        {
            this.txtUsername.Text = this.txtUsername.Text.Trim();
        }

        protected void txtUsername_TextChanged(object sender, EventArgs e)
        {
            if (this.StreamAuth != null)
            {
                this.StreamAuth.Username = this.txtUsername.Text;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.OnBeforeValidate())
            {
                this.Save();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>False when no stream key is entered.</summary>
        protected virtual bool OnBeforeValidate()
        {
            return !string.IsNullOrEmpty(this.txtStreamName.Text);
        }

        /// <summary>Copies user, key, codec and bitrate from the controls to the channel.</summary>
        protected virtual void Save()
        {
            this.Channel.Username = this.txtUsername.Text;
            this.Channel.StreamName = this.txtStreamName.Text;
            this.Channel.VCodec = this.vCodecKey;
            this.Channel.MaxBitrate = this.numMaxBitrate.Value.ToString(CultureInfo.InvariantCulture);
        }

        public virtual void SetChannelDisplayName(string menuName, Channel channel, bool escapeAmpersand)
        {
            if (!string.IsNullOrEmpty(menuName))
            {
                channel.DisplayName = string.Format("{0} - {1}", menuName, channel.Username);
            }
            if (escapeAmpersand && channel.DisplayName != null)
            {
                channel.DisplayName = channel.DisplayName.Replace("&", "&&");
            }
        }

        protected virtual bool ChannelIsValid2(bool isBwTesting)
        {
            return !string.IsNullOrEmpty(this.Channel.StreamName);
        }

        protected virtual bool OnBeforeTestBandwidth2()
        {
            return true;
        }

        protected virtual bool OnAfterTestBandwidth2()
        {
            return true;
        }

        /// <summary>
        /// The test link's routine: the host's bandwidth test to the channel's ingest, between the
        /// two hooks.
        /// </summary>
        public void TestBandwidth()
        {
            if (!this.ChannelIsValid2(true) || !this.OnBeforeTestBandwidth2())
            {
                return;
            }
            try
            {
                this.WriteLogLine(string.Format("Bandwidth test of {0} as {1}", this.Channel.PreferredRtmpUrl, this.Channel.RecordingFileType));
                this.Host.StartBWTest(new StartStreamArgs(this.Channel) { xsplitbwtest = true }, this.WriteLogLine);
                long slowRetryCount = 0, lastSendBytesPerSec = 0, totalFramesRetried = 0, avgSendBytesPerSec = 0;
                this.Host.GetBWStats(ref slowRetryCount, ref lastSendBytesPerSec, ref totalFramesRetried, ref avgSendBytesPerSec);
                this.WriteLogLine(string.Format("Bandwidth: {0} kbps", avgSendBytesPerSec * 8 / 1000));
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                this.WriteLogLine("Bandwidth test failed");
            }
            finally
            {
                this.Host.StopBWTest();
                this.OnAfterTestBandwidth2();
            }
        }

        /// <summary>
        /// Checks that the API's port 443 can be reached; when it can't, prompts (if asked) and
        /// returns false.
        /// </summary>
        protected bool CheckPort443(bool showPromptIfClosed)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(this.StreamAuth.ApiDomain, 443);
                }
                return true;
            }
            catch (SocketException)
            {
                if (showPromptIfClosed)
                {
                    frmMessageBox.Show(this, string.Format("{0} can't be reached on port 443. Please check your firewall.", this.StreamAuth.ApiDomain), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return false;
            }
        }
    }
}

namespace SplitMediaLabs.StreamingSdk
{
    /// <summary>The streaming SDK's channel properties form.</summary>
    public class ChannelPropsForm1 : SplitMediaLabs.Xsplit.AddinFramework.ChannelPropsForm1
    {
    }
}
