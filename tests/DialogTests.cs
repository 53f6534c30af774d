/*
 * Drives the NorroRaProps dialog through the Ui helpers as a user would, then checks the controls,
 * the channel and the profile data that result. Each test builds a channel with Ui.SavedChannel,
 * passing a saved key or null for none, opens the dialog on it with Ui.Open and disposes it when
 * the test ends. Ui.Answering answers the message boxes the dialog raises by the names
 * frmMessageBox gives its buttons. It returns the texts those boxes showed, so a test can assert
 * both the wording and how many boxes appeared.
 */
using System.Linq;
using System.Windows.Forms;

using SplitMediaLabs.Xsplit.AddinFramework;
using Xunit;

namespace NorroRa.Tests
{
    /// <summary>
    /// The properties dialog, shown and used as a user does.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// The four x264 options the tests expect on an FTL channel. With the fast preset in front
        /// they make up the channel's Preset, as the assert further down shows.
        /// </summary>
        const string X264FtlCommands = "ex:profile:main&ex:filler:0&ex:tune:zerolatency&ex:no-scenecut:1";

        [Fact]
        public void NewChannelOpensUnauthorizedOutsideFtl()
        {
            // A null key gives a channel with nothing saved, so the dialog must open in its
            // unauthorized, non-FTL state.
            Channel channel = Ui.SavedChannel(null);
            using (NorroRaProps props = Ui.Open(channel))
            {
                Assert.Equal("Stream Key:", Ui.Get<Label>(props, "lblLiveUsername").Text);
                Assert.Equal("Please input a stream key.", Ui.Get<ComboBox>(props, "cboIngest").Text);
                // A PasswordChar of '\0' means the key box shows its text unmasked. A saved key
                // gets '*' instead.
                Assert.Equal('\0', Ui.Get<TextBox>(props, "txtStreamName2").PasswordChar);
                Assert.Equal("libw7aac", Ui.Get<ComboBox>(props, "cboAudioCodec").SelectedValue);
                Assert.True(Ui.Get<ComboBox>(props, "cboMode").Enabled);
                // Even with no key, opening writes the preset with the x264 FTL commands appended.
                Assert.Equal("fast&" + X264FtlCommands, channel.Preset);
                // No PictureBox may be left docked over the whole dialog once it has opened.
                Assert.DoesNotContain(props.Controls.OfType<PictureBox>(), p => p.Dock == DockStyle.Fill);
            }
        }

        [Fact]
        public void SavedFtlChannelOpensMaskedInFtlState()
        {
            // Same as above but with a saved key, which puts the dialog in its FTL state: masked
            // key, mode locked to CBR, stream delay off and Opus audio.
            Channel channel = Ui.SavedChannel("alice_k1");
            using (NorroRaProps props = Ui.Open(channel))
            {
                TextBox keyBox = Ui.Get<TextBox>(props, "txtStreamName2");
                Assert.Equal("alice_k1", keyBox.Text);
                Assert.Equal('*', keyBox.PasswordChar);
                ComboBox mode = Ui.Get<ComboBox>(props, "cboMode");
                Assert.False(mode.Enabled);
                Assert.Equal("CBR", mode.Text);
                Assert.False(Ui.Get<CheckBox>(props, "chkStreamDelay").Checked);
                Assert.Equal("libopus", Ui.Get<ComboBox>(props, "cboAudioCodec").SelectedValue);
                // Saved by an older plug-in version: the missing FTL defaults are added.
                Assert.Equal(X264FtlCommands, channel.CodecCommands);
            }
        }

        [Fact]
        public void SavedFtlChannelOnAnEncoderWithoutFtlComesUpOnX264()
        {
            // The second argument saves an encoder that has no FTL defaults. Opening must move the
            // channel and the codec box to libx264ext with the x264 commands.
            Channel channel = Ui.SavedChannel("alice_k1", "libh264aver");
            using (NorroRaProps props = Ui.Open(channel))
            {
                Assert.Equal("libx264ext", channel.VCodec);
                Assert.Equal(X264FtlCommands, channel.CodecCommands);
                Assert.Equal("libx264ext", Ui.Get<ComboBox>(props, "cboCodec").SelectedValue);
            }
        }

        [Fact]
        public void KeyBoxAuthorizesSavesAndDeauthorizes()
        {
            using (NorroRaProps props = Ui.Open(Ui.SavedChannel(null)))
            {
                // Entering a key authorizes at once. The test expects the user name bob from the
                // key bob_k2_x, both stored in the profile, and the box now masked.
                Ui.EnterKey(props, "bob_k2_x");
                Assert.Equal("bob", props.Channel.Username);
                Assert.Equal("bob_k2_x", props.GetProfileData<string>(props.ProfileId, "access_token"));
                Assert.Equal("bob", props.GetProfileData<string>(props.ProfileId, "uid"));
                Assert.Equal('*', Ui.Get<TextBox>(props, "txtStreamName2").PasswordChar);

                // An unchanged key makes no call: the profile, cleared behind its back, stays so.
                props.SetProfileData(props.ProfileId, "access_token", null);
                Ui.EnterKey(props, "bob_k2_x");
                Assert.Null(props.GetProfileData<string>(props.ProfileId, "access_token"));

                // An empty key deauthorizes. The uid is cleared and CheckRtmp turns false, which
                // is what the host reads to decide whether going live is offered.
                Ui.EnterKey(props, "");
                Assert.Null(props.GetProfileData<string>(props.ProfileId, "uid"));
                Assert.False(props.StreamAuth.CheckRtmp());
            }
        }

        [Fact]
        public void OkSavesTheChannel()
        {
            Channel channel = Ui.SavedChannel(null);
            using (NorroRaProps props = Ui.Open(channel))
            {
                Ui.EnterKey(props, "alice_k3");
                // PerformClick runs the OK handler as a real click would. The dialog's result and
                // the saved channel fields are checked afterwards.
                Ui.Get<Button>(props, "btnOK").PerformClick();
                Ui.Pump(100);

                Assert.Equal(DialogResult.OK, props.DialogResult);
                Assert.Equal("NorroRa - alice", channel.DisplayName);
                Assert.Equal("NorroRa - alice", channel.Name);
                Assert.Equal("alice_k3", channel.StreamName);
                // Saving must also switch the channel's rtmp config to FTL.
                Assert.Equal("1", channel.GetRtmpConfig("useFtl"));
            }
        }

        [Fact]
        public void OkWithoutAKeyIsRefused()
        {
            Channel channel = Ui.SavedChannel(null);
            using (NorroRaProps props = Ui.Open(channel))
            {
                // "okButton" is the name AddButtons derives from DialogResult.OK: the lower-cased
                // result followed by "Button". Answering uses it to close the single refusal box.
                var texts = Ui.Answering(() => Ui.Get<Button>(props, "btnOK").PerformClick(), "okButton");

                Assert.Equal(new[] { props.GetLocalizedText("msgAuthorizeRequired") }, texts);
                Assert.NotEqual(DialogResult.OK, props.DialogResult);
                // A refused OK saves nothing, so the name of a fresh channel stays null.
                Assert.Null(channel.Name);
            }
        }

        [Fact]
        public void PickingAnEncoderAppliesItsFtlDefaultsOrIsRefused()
        {
            Channel channel = Ui.SavedChannel("alice_k1");
            using (NorroRaProps props = Ui.Open(channel))
            {
                ComboBox codec = Ui.Get<ComboBox>(props, "cboCodec");
                // Setting SelectedValue fires the same handlers as picking from the list. This
                // encoder's FTL defaults replace the x264 ones in both CodecCommands and Preset.
                codec.SelectedValue = "libh264qs2ext";
                Assert.Equal("ex:profile:main&ex:goprefdist:1", channel.CodecCommands);
                Assert.Equal("fast&ex:profile:main&ex:goprefdist:1", channel.Preset);
                Assert.Equal(props.GetLocalizedText("lblNVExtra_WithData"), Ui.Get<Label>(props, "lblNVExtra").Text);
                // _customPreset is a private array read by Ui.Get. It holds each encoder's
                // commands at that encoder's index in the codec box.
                Assert.Equal(channel.CodecCommands, Ui.Get<string[]>(props, "_customPreset")[codec.SelectedIndex]);

                codec.SelectedValue = "libhevcnvext";
                Assert.Equal("ex:profile:main", channel.CodecCommands);

                // An encoder without FTL support raises one box. After it is answered, the box,
                // the channel and the commands all fall back to x264.
                var texts = Ui.Answering(() => codec.SelectedValue = "libh264vce2ext", "okButton");
                Assert.Equal(new[] { props.GetLocalizedText("msgVcodecNotSupportedForFtl") }, texts);
                Assert.Equal("libx264ext", codec.SelectedValue);
                Assert.Equal("libx264ext", channel.VCodec);
                Assert.Equal(X264FtlCommands, channel.CodecCommands);
            }
        }

        [Fact]
        public void BandwidthTestRunsAsFtlAndRestoresTheChannel()
        {
            using (NorroRaProps props = Ui.Open(Ui.SavedChannel("alice_k1")))
            {
                // Ui.Output returns what the action wrote as text. The test looks in that log for
                // the run being done as FTL, then checks that the channel's recording file type is
                // back to null.
                string log = Ui.Output(props.TestBandwidth);

                Assert.Contains(" as ftl", log);
                Assert.Null(props.Channel.RecordingFileType);
            }
        }
    }
}
