using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Drawing;

using SplitMediaLabs.Xsplit;
using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;

using NorroRa.ApiBase;
using NorroRa.Entities.Ftl;

using XSplit.ControlLibrary;
using System.ComponentModel;

namespace NorroRa
{
    public partial class NorroRaProps
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblServer;
        private BorderlessTextField txtStreamName2;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblServer = new System.Windows.Forms.Label();
            this.txtStreamName2 = new global::XSplit.ControlLibrary.BorderlessTextField();
            this.grpChannelCustom.SuspendLayout();
            this.grpChannel.SuspendLayout();
            this.grpVideoEncoding.SuspendLayout();
            this.grpAudioEncoding.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlBwTest.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.numMaxBitrate)).BeginInit();
            this.pnlNConfigure.SuspendLayout();
            this.pnlNExtra.SuspendLayout();
            this.pnlNBuffer.SuspendLayout();
            this.pnlNResolution.SuspendLayout();
            this.pnlNPreset.SuspendLayout();
            this.pnlNMaxKeyint.SuspendLayout();
            this.pnlNQuality.SuspendLayout();
            this.pnlStrictCBR.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numMaxBitrate2)).BeginInit();
            this.flpStreamDelay.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.numStreamDelay)).BeginInit();
            this.pnlNFPS.SuspendLayout();
            this.grpNetworkConnection.SuspendLayout();
            this.flpMultitrack.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.pbMultitrack)).BeginInit();
            this.SuspendLayout();
            // 
            // grpChannelCustom
            // 
            this.grpChannelCustom.Location = new global::System.Drawing.Point(71, 12);
            this.grpChannelCustom.Size = new global::System.Drawing.Size(601, 151);
            // 
            // txtName
            // 
            this.txtName.Size = new global::System.Drawing.Size(523, 20);
            // 
            // lblStreamName
            // 
            this.lblStreamName.Location = new global::System.Drawing.Point(5, 73);
            // 
            // txtLink
            // 
            this.txtLink.Size = new global::System.Drawing.Size(523, 20);
            // 
            // txtDescription
            // 
            this.txtDescription.Size = new global::System.Drawing.Size(523, 20);
            // 
            // txtStreamName
            // 
            this.txtStreamName.Location = new global::System.Drawing.Point(73, 21);
            this.txtStreamName.Size = new global::System.Drawing.Size(348, 20);
            // 
            // txtRtmpUrl
            // 
            this.txtRtmpUrl.Size = new global::System.Drawing.Size(523, 20);
            // 
            // lblIngest
            // 
            this.lblIngest.Location = new global::System.Drawing.Point(7, -18);
            this.lblIngest.Visible = false;
            // 
            // cboIngest
            // 
            this.cboIngest.Location = new global::System.Drawing.Point(71, 43);
            this.cboIngest.Size = new global::System.Drawing.Size(350, 21);
            this.cboIngest.Visible = false;
            // 
            // grpChannel
            // 
            this.grpChannel.Controls.Add(this.txtStreamName2);
            this.grpChannel.Controls.Add(this.lblServer);
            this.grpChannel.Size = new global::System.Drawing.Size(519, 43);
            this.grpChannel.Controls.SetChildIndex(this.txtUsername, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblIngest, 0);
            this.grpChannel.Controls.SetChildIndex(this.txtPassword, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblStreamChannel, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblLivePassword, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblChannel, 0);
            this.grpChannel.Controls.SetChildIndex(this.cboStreamChannel, 0);
            this.grpChannel.Controls.SetChildIndex(this.cboIngest, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblServer, 0);
            this.grpChannel.Controls.SetChildIndex(this.pnlBwTest, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblLiveUsername, 0);
            this.grpChannel.Controls.SetChildIndex(this.txtStreamName2, 0);
            // 
            // chkRecordStream
            // 
            this.chkRecordStream.Location = new global::System.Drawing.Point(71, 241);
            this.chkRecordStream.TabIndex = 6;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new global::System.Drawing.Point(517, 305);
            // 
            // btnOK
            // 
            this.btnOK.Location = new global::System.Drawing.Point(436, 305);
            // 
            // lblStreamChannel
            // 
            this.lblStreamChannel.Location = new global::System.Drawing.Point(5, 43);
            this.lblStreamChannel.TabIndex = 2;
            this.lblStreamChannel.Visible = false;
            // 
            // txtUsername
            // 
            this.txtUsername.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left)));
            this.txtUsername.Location = new global::System.Drawing.Point(71, 18);
            this.txtUsername.PasswordChar = '*';
            this.txtUsername.Size = new global::System.Drawing.Size(369, 21);
            this.txtUsername.Visible = false;
            // 
            // lblLiveUsername
            // 
            this.lblLiveUsername.Size = new global::System.Drawing.Size(66, 21);
            this.lblLiveUsername.Text = "Stream Key:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new global::System.Drawing.Point(89, 192);
            this.txtPassword.Size = new global::System.Drawing.Size(561, 20);
            this.txtPassword.Visible = false;
            // 
            // lblLivePassword
            // 
            this.lblLivePassword.Location = new global::System.Drawing.Point(7, 195);
            this.lblLivePassword.Visible = false;
            // 
            // cboStreamChannel
            // 
            this.cboStreamChannel.Location = new global::System.Drawing.Point(71, 73);
            this.cboStreamChannel.Size = new global::System.Drawing.Size(444, 21);
            this.cboStreamChannel.Visible = false;
            // 
            // grpVideoEncoding
            // 
            this.grpVideoEncoding.Location = new global::System.Drawing.Point(71, 59);
            // 
            // grpAudioEncoding
            // 
            this.grpAudioEncoding.Location = new global::System.Drawing.Point(71, 140);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::NorroRa.Properties.Resources.NorroRa_properties_icon;
            this.pictureBox1.Location = new global::System.Drawing.Point(3, 11);
            this.pictureBox1.Size = new global::System.Drawing.Size(62, 62);
            // 
            // lnkSignUpHere
            // 
            this.lnkSignUpHere.LinkArea = new global::System.Windows.Forms.LinkArea(0, 32);
            this.lnkSignUpHere.Location = new global::System.Drawing.Point(71, 286);
            this.lnkSignUpHere.Size = new global::System.Drawing.Size(179, 13);
            this.lnkSignUpHere.Tag = "https://www.norrora.com/login";
            this.lnkSignUpHere.Text = "No NorroRa account? Sign up here.";
            // 
            // pnlBwTest
            // 
            this.pnlBwTest.Location = new global::System.Drawing.Point(424, 43);
            this.pnlBwTest.Size = new global::System.Drawing.Size(90, 21);
            this.pnlBwTest.TabIndex = 6;
            // 
            // lblTestBW
            // 
            this.lblTestBW.Size = new global::System.Drawing.Size(90, 21);
            this.lblTestBW.Visible = false;
            // 
            // pnlMainBorder
            // 
            this.pnlMainBorder.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left)
                        | global::System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMainBorder.Size = new global::System.Drawing.Size(525, 227);
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new global::System.Drawing.Point(474, 244);
            // 
            // chkStreamDelay
            // 
            this.chkStreamDelay.Visible = false;
            // 
            // flpStreamDelay
            // 
            this.flpStreamDelay.Location = new global::System.Drawing.Point(367, 278);
            this.flpStreamDelay.Size = new global::System.Drawing.Size(226, 23);
            this.flpStreamDelay.Visible = false;
            // 
            // lblStreamDelay
            // 
            this.lblStreamDelay.Visible = false;
            // 
            // numStreamDelay
            // 
            this.numStreamDelay.Visible = false;
            // 
            // grpNetworkConnection
            // 
            this.grpNetworkConnection.Location = new global::System.Drawing.Point(71, 190);
            // 
            // btnDeleteChannel
            // 
            this.btnDeleteChannel.Location = new global::System.Drawing.Point(70, 305);
            // 
            // flpMultitrack
            // 
            this.flpMultitrack.Location = new global::System.Drawing.Point(89, 262);
            // 
            // lblServer
            // 
            this.lblServer.BackColor = global::System.Drawing.Color.Black;
            this.lblServer.ForeColor = global::System.Drawing.Color.White;
            this.lblServer.Location = new global::System.Drawing.Point(5, 43);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new global::System.Drawing.Size(66, 21);
            this.lblServer.TabIndex = 50;
            this.lblServer.Text = "Server:";
            this.lblServer.TextAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
            this.lblServer.Visible = false;
            // 
            // txtStreamName2
            // 
            this.txtStreamName2.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left)
                        | global::System.Windows.Forms.AnchorStyles.Right)));
            this.txtStreamName2.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtStreamName2.Location = new global::System.Drawing.Point(71, 18);
            this.txtStreamName2.Margin = new global::System.Windows.Forms.Padding(4);
            this.txtStreamName2.Name = "txtStreamName2";
            this.txtStreamName2.PasswordChar = '*';
            this.txtStreamName2.ReadOnly = false;
            this.txtStreamName2.Size = new global::System.Drawing.Size(444, 21);
            this.txtStreamName2.TabIndex = 51;
            this.txtStreamName2.Enter += new global::System.EventHandler(this.txtStreamName2_Enter);
            this.txtStreamName2.Leave += new global::System.EventHandler(this.txtStreamName2_Leave);
            // 
            // NorroRaProps
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(600, 338);
            this.Location = new global::System.Drawing.Point(0, 0);
            this.Name = "NorroRaProps";
            this.RequiresLogin = true;
            this.SelectFlashUserAgent = false;
            this.SignUpLinkText = "No NorroRa account? Sign up here.";
            this.SignUpLinkUrl = "https://www.norrora.com/login";
            this.Text = "NorroRa Properties";
            this.grpChannelCustom.ResumeLayout(false);
            this.grpChannelCustom.PerformLayout();
            this.grpChannel.ResumeLayout(false);
            this.grpChannel.PerformLayout();
            this.grpVideoEncoding.ResumeLayout(false);
            this.grpVideoEncoding.PerformLayout();
            this.grpAudioEncoding.ResumeLayout(false);
            this.grpAudioEncoding.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlBwTest.ResumeLayout(false);
            ((global::System.ComponentModel.ISupportInitialize)(this.numMaxBitrate)).EndInit();
            this.pnlNConfigure.ResumeLayout(false);
            this.pnlNExtra.ResumeLayout(false);
            this.pnlNExtra.PerformLayout();
            this.pnlNBuffer.ResumeLayout(false);
            this.pnlNBuffer.PerformLayout();
            this.pnlNResolution.ResumeLayout(false);
            this.pnlNResolution.PerformLayout();
            this.pnlNPreset.ResumeLayout(false);
            this.pnlNPreset.PerformLayout();
            this.pnlNMaxKeyint.ResumeLayout(false);
            this.pnlNMaxKeyint.PerformLayout();
            this.pnlNQuality.ResumeLayout(false);
            this.pnlNQuality.PerformLayout();
            this.pnlStrictCBR.ResumeLayout(false);
            this.pnlStrictCBR.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numMaxBitrate2)).EndInit();
            this.flpStreamDelay.ResumeLayout(false);
            this.flpStreamDelay.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.numStreamDelay)).EndInit();
            this.pnlNFPS.ResumeLayout(false);
            this.pnlNFPS.PerformLayout();
            this.grpNetworkConnection.ResumeLayout(false);
            this.grpNetworkConnection.PerformLayout();
            this.flpMultitrack.ResumeLayout(false);
            this.flpMultitrack.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.pbMultitrack)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
