/*
 * Builds the NorroRa channel properties dialog on top of the XSplit ChannelPropsForm1 base form,
 * where one masked stream-key box (txtStreamName2) replaces the username and password fields. When
 * the user leaves that box with a changed key, the key goes to NorroRaAuth for authorization, and
 * the returned token fills the channel's username and the hidden stream-name field. SetChannelToUi
 * loads saved credentials, checks port 443, reads the useFtl flag from the channel's RTMP config
 * and hands it to the FTL handler. That handler forces CBR and the opus audio codec and swaps in
 * encoder commands from defaults that are cloned and adjusted for each encoder family. Save writes
 * the display name, stream name and useFtl flag back, and the bandwidth-test hooks clone the
 * channel before a test and restore the clone afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Web;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

using SplitMediaLabs.Xsplit;
using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;

using NorroRa.ApiBase;
using NorroRa.Entities.Ftl;

using XSplit.ControlLibrary;
using System.ComponentModel;
using XSplit.ControlLibrary.Extensions;
using Utils = SplitMediaLabs.Xsplit.AddinFramework.Utils;

namespace NorroRa
{
    /// <summary>
    /// Properties dialog for "NorroRa"
    /// </summary>
    public partial class NorroRaProps : SplitMediaLabs.StreamingSdk.ChannelPropsForm1
    {
        public static string ServiceName = "NorroRa";
        /// <summary>
        /// MenuName is the prefix of both Channel.Name and DisplayName written in Save, giving
        /// names such as "NorroRa - 12345" when the username is "12345".
        /// </summary>
        public static string MenuName = "NorroRa";
        public static Bitmap ServiceIcon = global::NorroRa.Properties.Resources.NorroRa_16x16;
        /// <summary>
        /// Created only outside design mode and shared with the base as StreamAuth; most methods
        /// below dereference it without a null check.
        /// </summary>
        internal NorroRaAuth oauth;
        /// <summary>
        /// Starts true but is overwritten in SetChannelToUi from the channel's "useFtl" config; it
        /// gates the hardware-encoder checks and the choice of FTL defaults.
        /// </summary>
        internal bool useFTL = true;
        /// <summary>
        /// Holds the key box text from the moment the box gained focus; the Leave handler compares
        /// against it so that only a changed key triggers authorization.
        /// </summary>
        internal string keyBuffer = "";
        /// <summary>
        /// Filled from Channel.StreamName on load and from the key box on leave; ChannelIsValid2
        /// requires it to be non-empty, and Save writes it back to the channel.
        /// </summary>
        public string StreamName;

        public override Guid _serviceId
        {
            get { return new Guid("73896428-92F8-4AE5-920E-42FC73B9C1CD"); }
        }

        /// <summary>
        /// True makes GetKbitAudio divide bitrates by 1000.
        /// </summary>
        protected override bool UseKbitAudioRate
        {
            get { return true; }
        }

        internal string AutoIngestLabel
        {
            get { return GetLocalizedText("AutoRTMPServer"); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public NorroRaProps()
        {
            InitializeComponent();
            // InitializeComponent runs before this check so the designer can still render the
            // controls; everything after it needs a live host.
            if (DesignMode) { return; }

            this._serviceName = ServiceName;
            Api.ShowDebugMessages = true;
            this.SetPluginDefaults();

            if (!DesignMode) {
                StreamAuth = oauth = new NorroRaAuth(this);
            }

            // The base form's own username handlers are detached; here the username is set from
            // the token's userId in txtStreamName2_Leave.
            txtUsername.Validated -= base.txtUsername_Validated;
            txtUsername.TextChanged -= base.txtUsername_TextChanged;
        }

        private void SetPluginDefaults()
        {
            this.cboIngest.Visible = false;
        }
        
        /// <summary>
        /// Switches the combo back to normal drawing and removes the owner-draw handlers before
        /// disabling it, so it shows plain text; OnLoad applies this to the audio codec box, whose
        /// value the FTL handler sets.
        /// </summary>
        private void DisableComboBox(ComboBox comboBox)
        {
            comboBox.DrawMode = DrawMode.Normal;
            comboBox.DrawItem -= PresetComboBox_DrawItem;
            comboBox.DropDownClosed -= PresetComboBox_DropDownClosed;
            comboBox.Enabled = false;
        }

        /// <summary>
        /// Constructor which also accept a ChannelPropsArgs for the arguments for the Property dialog.
        /// </summary>
        public NorroRaProps(ChannelPropsArgs args)
            : this()
        {
            // With null args the dialog keeps only what the parameterless constructor set: no
            // Host, no Channel and no token object.
            if (args == null)
                return;

            this.Host = args.AddinHost;
            this.Channel = args.Channel;
            // Each debug flag is on only when its integer property equals exactly 1.
            this.devDebug = args.GetIntegerProperty("devDebug") == 1;
            this.pvDebug = args.GetIntegerProperty("pvDebug") == 1;

            // The token object is taken from the channel here, before SetChannelToUi calls
            // LoadTokenCredentials.
            this.oauth.SetTokenObject(this.Channel);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Set before base.OnLoad so the UI filling it triggers counts as programmatic:
            // SetChannelToUi defers the port check, and the FTL handler does not write into the
            // custom presets. OnShown clears it once the form is visible.
            this.programmaticChange = true;
            base.OnLoad(e);
            this.StreamName = this.Channel.StreamName;
            DisableComboBox(cboAudioCodec);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.programmaticChange = false;
        }

        /// <summary>
        /// Uses values from the Channel class to populate UI controls
        /// </summary>
        protected override void SetChannelToUi()
        {
            this.lblLiveUsername.Text = "Stream Key:";
            this.cboIngest.Text = "Please input a stream key.";
            this.cboIngest.Visible = true;
            // The loading overlay covers the form until the using block ends, including the early
            // returns inside the try.
            using (new LoadingPanel(this)) {
                // A username already held by oauth is kept; the channel's username is only a
                // fallback.
                if (string.IsNullOrEmpty(this.oauth.Username)) {
                    this.oauth.Username = this.Channel.Username;
                }
                this.oauth.LoadTokenCredentials();

                try {
                    bool check443 = true;
                    // While loading, the port check is queued with BeginInvoke and its result is
                    // ignored, so check443 stays true and loading goes on; otherwise a closed port
                    // returns before base.SetChannelToUi fills the controls, while the finally
                    // block still runs.
                    if (this.programmaticChange) {
                        this.BeginInvoke(new MethodInvoker(() => { CheckPort443(true); }));
                    } else {
                        check443 = CheckPort443(true);
                    }

                    if (!check443) { return; }

                    base.SetChannelToUi();

                    this.useFTL = this.Channel.GetRtmpConfig("useFtl") == "1";
                    // resetToDefault is false here, so stored or custom codec commands are kept
                    // instead of being replaced by the FTL defaults.
                    this.useFTL_CheckedChanged(useFTL, EventArgs.Empty, false);

                    this.RefreshIngestList();

                } catch (ApiBase.ApiException ex) {
                    // The authorization is cleared before the message is shown; the finally block
                    // then runs RefreshUIAuthorizedState, which finds no saved authorization and
                    // unmasks the key box.
                    this.oauth.Deauthorize();
                    ShowError(ex.Message);
                    return;
                } finally {
                    // The codec combo is enabled only when there is more than one codec to choose;
                    // with zero or one item it stays disabled.
                    this.cboCodec.Enabled = cboCodec.Items.Count > 1;

                    RefreshUIAuthorizedState();
                    // This runs on every SetChannelToUi, so the handler is detached first and stays
                    // attached once.
                    cboCodec1.SelectedIndexChanged -= new EventHandler(cboCodec1_SelectedIndexChanged);
                    cboCodec1.SelectedIndexChanged += new EventHandler(cboCodec1_SelectedIndexChanged);
                }
            }
        }

        internal void ShowError(string message)
        {
            this.ShowError(this, message, this.Text);
        }

        internal void ShowError(IWin32Window owner, string message, string title)
        {
            XSplit.ControlLibrary.frmMessageBox.Show(owner, message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal DialogResult ShowError(string message, string title, MessageBoxButtons? mbb = null, MessageBoxIcon? mbi = null)
        {
            return ShowError(this, message, title, mbb, mbi);
        }

        internal DialogResult ShowError(IWin32Window owner, string message, string title, MessageBoxButtons? mbb = null, MessageBoxIcon? mbi = null)
        {
            return ShowError(owner, message, title, mbb, null, mbi, null);
        }

        internal DialogResult ShowError(IWin32Window owner, string message, string title, MessageBoxButtons? mbb = null, string otherButtons = null, MessageBoxIcon? mbi = null, DialogResult? closeButtonResult = null)
        {
            var dr = DialogResult.None;
            string sresult = null;

            // InvokeIfRequired runs the box on the UI thread, so this overload can be called from
            // a worker thread; the result comes back through the captured dr.
            this.InvokeIfRequired(() =>
            {
                dr = XSplit.ControlLibrary.frmMessageBox.Show(1, owner, message, title, null, mbb, otherButtons, mbi, null, true, null, null, ref sresult, closeButtonResult);
            });

            return dr;
        }

        /// <summary>
        /// Shows failure message when server responds with an application error code.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultMessage"></param>
        internal void ShowErrorForResponse(Response obj, string defaultMessage)
        {
            // The text comes from ResponseHelper, with defaultMessage passed as its fallback; it
            // is also written to the debug view before being shown.
            string errorMessage = NorroRaProps.GetErrorForResponse(obj, defaultMessage);
            Utility.WriteToDebugView(errorMessage);
            ShowError(errorMessage);
        }

        static internal string GetErrorForResponse(Response obj, string defaultMessage)
        {
            return ResponseHelper.GetErrorMessageOrDefault(obj, defaultMessage);
        }

        protected override bool OnBeforeValidate()
        {
            // When validation starts while the key box still has focus, its Leave event has not
            // fired yet, so the handler is called here to authorize a newly typed key first.
            if (this.ActiveControl == this.txtStreamName2)
            {
                this.txtStreamName2_Leave(this.txtStreamName2, EventArgs.Empty);
            }

            // The trimmed key is copied into the hidden txtStreamName so the base validation sees
            // the same value.
            this.txtStreamName2.Text = this.txtStreamName2.Text.Trim();
            this.txtStreamName.Text = this.txtStreamName2.Text;

            bool result = base.OnBeforeValidate();

            // A failed authorization makes the result false and puts focus back on the key box.
            if (!this.oauth.CheckAuthorizationState())
            {
                result = false;
                this.txtStreamName2.Focus();
            }

            // The && short-circuits, so the port check runs only when everything before it passed.
            return result && CheckPort443(true);
        }

        /// <summary>
        /// Called to save the setting as channel into the Channel class
        /// </summary>
        protected override void Save()
        {
            // The base saves first; the name fields below then overwrite what it wrote.
            base.Save();

            if (this.Channel != null)
            {
                this.SetChannelDisplayName(MenuName, this.Channel, true);
                this.Channel.StreamName = StreamName;
                this.Channel.Name = string.Format("{0} - {1}", MenuName, this.Channel.Username);
                // The flag is written as "1" on every save, whatever the useFTL field holds.
                this.Channel.SetRtmpConfig("useFtl", "1");
            }
            // User data is saved even when Channel is null.
            this.oauth.SaveUserData();
        }

        /// <summary>
        /// Refresh the same control based on oauth state.
        /// </summary>
        private void RefreshUIAuthorizedState()
        {
            // With a saved authorization the box shows the token value, masked by the '*'
            // PasswordChar; otherwise the mask is removed and focus moves there so a key can be
            // typed.
            if (this.oauth.HasSavedAuthorization)
            {
                this.txtStreamName2.Text = this.oauth.access_token.value;
                return;
            }

            this.txtStreamName2.PasswordChar = '\0';
            this.txtStreamName2.Focus();
        }

        private void RefreshIngestList()
        {

        }

        /// <summary>
        /// Disables the keystrokes on interaction with the given combobox to prevent keyboard controls.
        /// </summary>
        /// <param name="sender">The combobox triggering the event.</param>
        /// <param name="e"></param>
        private void comboBoxPing1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every keypress is marked handled, so the selection can only be changed with the
            // mouse.
            e.Handled = true;
        }

        internal bool CheckPort443Int(bool showPromptIfClosed)
        {
            // Gives internal callers access to the base form's port check.
            return base.CheckPort443(showPromptIfClosed);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
        }

        public override void SetChannelDisplayName(string menuName, Channel channel, bool escapeAmpersand)
        {
            if (string.IsNullOrEmpty(menuName) && !string.IsNullOrEmpty(channel.DisplayName) && !escapeAmpersand) {
                channel.DisplayName = channel.DisplayName.Replace("&&", "&");
            }
            // The display name is composed here as "menuName - username", and the base then
            // receives null as its menu name with this text already in channel.DisplayName.
            channel.DisplayName = string.Format("{0} - {1}", menuName, channel.Username);
            base.SetChannelDisplayName(null, channel, escapeAmpersand);
        }

        public override string ProfileId
        {
            get
            {
                // The username is appended to the base id, giving each account its own profile id;
                // for example base "abc" and user "12345" give "abc12345".
                return string.Concat(base.ProfileId, Channel.Username);
            }
        }

        /// <summary>
        /// Declared with new to hide a base member of the same name. For the life of a using block
        /// it covers the parent form with a picture box showing an animated image.
        /// </summary>
        new internal class LoadingPanel : IDisposable
        {
            Form Parent;
            PictureBox _loadingIndicator;
            PictureBox LoadingIndicator
            {
                get
                {
                    // Created on first access with the parent's back colour; Dock Fill together
                    // with BringToFront makes it cover the whole client area.
                    if (_loadingIndicator == null)
                    {
                        _loadingIndicator = new PictureBox()
                        {
                            BackColor = Parent.BackColor,
                            Image = SplitMediaLabs.Xsplit.AddinFramework.Properties.Resources.download,
                            SizeMode = PictureBoxSizeMode.CenterImage,
                            Dock = DockStyle.Fill,
                        };
                    }
                    return _loadingIndicator;
                }
            }

            public LoadingPanel(Form parent)
            {
                this.Parent = parent;
                this.Parent.SuspendLayout();
                this.Parent.Controls.Add(LoadingIndicator);
                this.Parent.ResumeLayout();

                ShowLoadingIndicator();
            }

            protected virtual void ShowLoadingIndicator()
            {
                LoadingIndicator.BringToFront();
                LoadingIndicator.Show();
            }

            protected virtual void HideLoadingIndicator()
            {
                LoadingIndicator.Hide();
            }

            /// <summary>
            /// Teardown order: hide, release the image, remove the box from the form inside a
            /// layout suspension, then dispose the box itself.
            /// </summary>
            public void Dispose()
            {
                HideLoadingIndicator();
                this.Parent.SuspendLayout();
                LoadingIndicator.Image.Dispose();
                LoadingIndicator.Image = null;
                this.Parent.Controls.Remove(LoadingIndicator);
                this.Parent.ResumeLayout();
                LoadingIndicator.Dispose();
            }
        }

        #region ftl properties

        private void useFTL_CheckedChanged(object sender, EventArgs e)
        {
            // The event-driven path always resets the codec commands to defaults.
            this.useFTL_CheckedChanged(sender, e, true);
        }

        private void useFTL_CheckedChanged(object sender, EventArgs e, bool resetToDefault)
        {
            if (useFTL)
            {
                // With FTL on, a hardware or VCE encoder causes a warning and an early return,
                // before any control or command changes.
                if (isHw || isVCE2 || isVceHevc)
                {
                    WarnOnUnsupportedVcodecForFtl();
                    return;
                }
            }

            // FTL locks the rate-control mode and the stream-delay controls; the mode is forced to
            // CBR and the delay is unchecked.
            this.cboMode.Enabled = chkStreamDelay.Enabled = lblStreamDelay.Enabled = !useFTL;
            if (useFTL)
            {
                this.cboMode.Text = "CBR";
                this.chkStreamDelay.Checked = false;
            }

            this.cboAudioCodec.SelectedValue = useFTL ? "libopus" : "libw7aac";

            //set NVExtra label
            if (isX264 || isNV2 || isNVHevc || isQS2 || isQS2Hevc)
            {
                // While the base is data-binding the codec list, the codec commands are left as
                // they are.
                if (isDataBindingCodecList)
                    return;

                // Reflection reads the base class's private _customPreset array, indexed like the
                // codec combo; if the field is not found the array is null and only the
                // reset-to-default branch changes the commands.
                FieldInfo fieldInfo = typeof(SplitMediaLabs.Xsplit.AddinFramework.ChannelPropsForm1).GetField("_customPreset", BindingFlags.NonPublic | BindingFlags.Instance);
                string[] customPreset = fieldInfo != null ? (string[])fieldInfo.GetValue(this) : null;

                if (useFTL)
                {
                    if (resetToDefault)
                    {
                        // NVENC codecs take the Nvenc defaults, QuickSync codecs the Qs defaults,
                        // and every other codec the x264 defaults.
                        Channel channelDefaultsFtl = isNV2 || isNVHevc ? this.ChannelDefaultsFtlNvenc : (isQS2 || isQS2Hevc ? this.ChannelDefaultsFtlQs : this.ChannelDefaultsFtlX264);
                        this.Channel.CodecCommands = channelDefaultsFtl.CodecCommands;
                    }
                    else if (customPreset != null)
                    {
                        this.Channel.CodecCommands = customPreset[this.cboCodec.SelectedIndex];
                    }

                    string ffmpegParams;
                    var keyParams = Utils.ParseEncoderParams(this.Channel.CodecCommands, out ffmpegParams);
                    // The preset is the NV preset label text, then "&", then the parsed key
                    // parameters joined with "&" and ":"; the extra-parameters label switches
                    // wording depending on whether any key parameters exist.
                    this.Channel.Preset = this._preset = this.lblNVPreset.Text + "&" + keyParams.ToString("&", ":");
                    this.lblNVExtra.Text = GetLocalizedText(keyParams.Count != 0 ? "lblNVExtra_WithData" : "lblNVExtra_NoData");

                    // Only user-driven changes store the commands back into the slot of the
                    // selected codec, so later codec switches recall the edits.
                    if (!programmaticChange && customPreset != null) {
                        customPreset[this.cboCodec.SelectedIndex] = this.Channel.CodecCommands;
                    }
                }
                else
                {
                    if (resetToDefault)
                    {
                        this.Channel.CodecCommands = this.ChannelDefaults2.CodecCommands;
                    }
                    else if (customPreset != null)
                    {
                        this.Channel.CodecCommands = customPreset[this.cboCodec.SelectedIndex];
                    }

                    string ffmpegParams;
                    var keyParams = Utils.ParseEncoderParams(this.Channel.CodecCommands, out ffmpegParams);
                    this.Channel.Preset = this._preset = this.lblNVPreset.Text + "&" + keyParams.ToString("&", ":");
                    this.lblNVExtra.Text = GetLocalizedText(keyParams.Count != 0 ? "lblNVExtra_WithData" : "lblNVExtra_NoData");

                    if (!programmaticChange && customPreset != null) {
                        customPreset[this.cboCodec.SelectedIndex] = this.Channel.CodecCommands;
                    }
                }
            }
        }

        protected override bool OnBeforeTestBandwidth2()
        {
            // For FTL channels the channel is cloned and its recording file type set to "ftl" for
            // the test; OnAfterTestBandwidth2 puts the clone back.
            if (this.Channel.GetRtmpConfig("useFtl") == "1") {
                this.channelPreBwBak = this.Channel.Clone();
                this.Channel.RecordingFileType = "ftl";
            }
            return base.OnBeforeTestBandwidth2();
        }

        protected override bool OnAfterTestBandwidth2()
        {
            if(this.channelPreBwBak != null) {
                this.Channel = this.channelPreBwBak;
            }
            return base.OnAfterTestBandwidth2();
        }

        protected internal Channel ChannelDefaultsFtlX264
        {
            get
            {
                // Built once from ChannelDefaults2 and cached in the field; for x264 the commands
                // gain filler 0, tune zerolatency and no-scenecut, then are serialized again.
                if (channelDefaultsFtlX264 == null) {
                    channelDefaultsFtlX264 = this.ChannelDefaults2.Clone();
                    channelDefaultsFtlX264.SetRtmpConfig("useFtl", "1");
                    channelDefaultsFtlX264.VCodec = "libx264ext";
                    string ffmpegParams;
                    var codecCommands = Utils.ParseEncoderParams(channelDefaultsFtlX264.CodecCommands, out ffmpegParams); //redo the format of params to be optimized for ftl-broadcasting
                    codecCommands["ex:filler"] = "0";
                    codecCommands["ex:tune"] = "zerolatency";
                    codecCommands["ex:no-scenecut"] = "1";
                    channelDefaultsFtlX264.CodecCommands = codecCommands.ToString("&", ":");
                }
                return channelDefaultsFtlX264;
            }
        }

        protected Channel ChannelDefaultsFtlNvenc
        {
            get
            {
                // Cached like the x264 defaults; NVENC keeps the base commands but sets B-frames
                // to 0.
                if (channelDefaultsFtlNvenc == null) {
                    channelDefaultsFtlNvenc = this.ChannelDefaults2.Clone();
                    channelDefaultsFtlNvenc.SetRtmpConfig("useFtl", "1");
                    channelDefaultsFtlNvenc.VCodec = "libh264nvext";
                    channelDefaultsFtlNvenc.BFrames = 0;
                }                
                return channelDefaultsFtlNvenc;
            }
        }

        protected Channel ChannelDefaultsFtlQs
        {
            get
            {
                // Cached like the others; QuickSync adds goprefdist 1 to the base commands.
                if (channelDefaultsFtlQs == null) {
                    channelDefaultsFtlQs = this.ChannelDefaults2.Clone();
                    channelDefaultsFtlQs.SetRtmpConfig("useFtl", "1");
                    channelDefaultsFtlQs.VCodec = "libh264qs2ext";
                    string ffmpegParams;
                    var codecCommands = Utils.ParseEncoderParams(channelDefaultsFtlQs.CodecCommands, out ffmpegParams); //redo the format of params to be optimized for ftl-broadcasting
                    codecCommands["ex:goprefdist"] = "1";
                    channelDefaultsFtlQs.CodecCommands = codecCommands.ToString("&", ":");
                }
                return channelDefaultsFtlQs;
            }
        }

        private void cboCodec1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (useFTL)
            {
                if (isHw || isVCE2 || isVceHevc)
                {
                    WarnOnUnsupportedVcodecForFtl();
                    return;
                }
            }
            // Defaults are reset only for user-driven changes outside data binding; on load and
            // while binding, the stored commands stay.
            this.useFTL_CheckedChanged(null, null, !programmaticChange && !isDataBindingCodecList);
        }

        private void WarnOnUnsupportedVcodecForFtl()
        {
            ShowError(GetLocalizedText("msgVcodecNotSupportedForFtl"));
            // After the warning, the codec combo is set to the channel's codec if FTL supports it;
            // otherwise Channel.VCodec is first set to the x264 FTL codec and that value is
            // selected.
            SetVideoCodecValueSafe(cboCodec, (VcodecSupportsFtl(Channel.VCodec)) ? Channel.VCodec : (Channel.VCodec = ChannelDefaultsFtlX264.VCodec), true);
        }

        protected override void OnBeforeFixChannelSettings(bool isEditing, bool isAdding)
        {
            base.OnBeforeFixChannelSettings(isEditing, isAdding);
            // A new channel gets the FTL defaults straight away; an edited FTL channel with an
            // unsupported codec is moved to the x264 FTL codec and commands.
            if (isAdding) {
                useFTL_CheckedChanged(null, null, true);
            }
            else if (this.Channel.GetRtmpConfig("useFtl") == "1")
            {
                if (!VcodecSupportsFtl(this.Channel.VCodec))
                {
                    this.Channel.VCodec = ChannelDefaultsFtlX264.VCodec;
                    this.Channel.CodecCommands = ChannelDefaultsFtlX264.CodecCommands;
                }
                else if (string.IsNullOrEmpty(this.Channel.PluginVersion) || string.Compare(this.Channel.PluginVersion, "2.9.1701.3001", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    string ffmpegParams;
                    var current = Utils.ParseEncoderParams(this.Channel.CodecCommands, out ffmpegParams);
                    var newer = Utils.ParseEncoderParams((isNV2 || isNVHevc ? ChannelDefaultsFtlNvenc : (isQS2 || isQS2Hevc ? ChannelDefaultsFtlQs : ChannelDefaultsFtlX264)).CodecCommands, out ffmpegParams);
                    // Only keys that are missing are added from the newer defaults; values the
                    // user set are kept, and the merged commands are written back.
                    foreach (var p in newer) {
                        if (!current.ContainsKey(p.Key)) {
                            current[p.Key] = p.Value;
                        }
                    }
                    this.Channel.CodecCommands = current.ToString("&", ":");
                }
            }
        }

        internal bool VcodecSupportsFtl(string vcodec)
        {
            // The test works on prefixes: the AVerMedia key and the three VCE keys are rejected,
            // and any other codec, such as "libx264ext", passes.
            return !vcodec.StartsWith(AVerMediaHwEncoderKey)
                && !vcodec.StartsWith("libh264vce2ext")
                && !vcodec.StartsWith("libh264vceext")
                && !vcodec.StartsWith("libhevcvce2ext");
        }

        bool isX264 {
            get {
                // Matches by prefix, so any variant key starting with "libx264ext" counts as x264.
                return vCodecKey.StartsWith("libx264ext");
            }
        }

        const string AVerMediaHwEncoderKey = "libh264aver";

        public override bool OpusEnabled
        {
            get
            {
                // Always reports opus as available; the setter still forwards to the base, but the
                // getter does not read it.
                return true;
            }
            protected set
            {
                base.OpusEnabled = value;
            }
        }

        internal int GetKbitAudio(int abitrate)
        {
            // With kbit rates on, the cast truncates: 128000 gives 128 and 1500 gives 1.
            return this.UseKbitAudioRate ? (int)(abitrate / 1000f) : abitrate;
        }

        SplitMediaLabs.Xsplit.AddinFramework.Channel channelPreBwBak;
        SplitMediaLabs.Xsplit.AddinFramework.Channel channelDefaultsFtlX264;
        SplitMediaLabs.Xsplit.AddinFramework.Channel channelDefaultsFtlNvenc;
        SplitMediaLabs.Xsplit.AddinFramework.Channel channelDefaultsFtlQs;

        #endregion


        private void txtStreamName2_Enter(object sender, EventArgs e)
        {
            // The key is shown unmasked while editing, and its text at entry is recorded for the
            // comparison in Leave.
            this.keyBuffer = this.txtStreamName2.Text;
            this.txtStreamName2.PasswordChar = '\0';
        }

        private void txtStreamName2_Leave(object sender, EventArgs e)
        {
            // Authorization runs only when the text changed; with a token, the username and hidden
            // stream-name fields are filled from it and the UI state is refreshed.
            if (!this.keyBuffer.Equals(this.txtStreamName2.Text))
            {
                this.StreamName = this.txtStreamName2.Text;
                this.oauth.AuthorizeAndSave(this);
                if (this.oauth.access_token != null)
                {
                    this.Channel.Username = this.txtUsername.Text = this.oauth.access_token.userId;
                    this.txtStreamName.Text = this.oauth.access_token.value;
                    this.oauth.LoadTokenCredentials();
                    this.RefreshUIAuthorizedState();
                }
            }

            // The mask is put back on every leave, whether or not the key changed.
            this.txtStreamName2.PasswordChar = '*';
        }

        protected override bool ChannelIsValid2(bool isBwTesting)
        {
            // The channel counts as valid as soon as a stream name is set.
            return !String.IsNullOrEmpty(this.StreamName);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the codec handler that SetChannelToUi attaches, and releases the icon image
            // before the base disposes the controls.
            if (this.cboCodec1 != null)
            {
                this.cboCodec1.SelectedIndexChanged -= new System.EventHandler(this.cboCodec1_SelectedIndexChanged);
            }

            if (this.pictureBox1.Image != null)
            {
                this.pictureBox1.Image.Dispose();
                this.pictureBox1.Image = null;
            }

            this.StreamAuth = null;
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
