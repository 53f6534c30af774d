// Stand-in for the broadcaster host's control library (XSplit.ControlLibrary): its message box and
// its borderless text box. The real library can't be had; see README.md.
using System.Drawing;
using System.Windows.Forms;

namespace XSplit.ControlLibrary
{
    /// <summary>A text box drawn without a border.</summary>
    public class BorderlessTextField : TextBox
    {
        public BorderlessTextField()
        {
            this.BorderStyle = BorderStyle.None;
        }
    }

    /// <summary>
    /// A small modal message box: the text, a title and the asked buttons.
    /// </summary>
    public class frmMessageBox : Form
    {
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel();
        private bool _answered;
        private DialogResult? _closeButtonResult;

        private frmMessageBox(string text, string caption)
        {
            this.Text = caption;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(360, 130);
            this.MinimizeBox = this.MaximizeBox = false;
            this._buttons.Dock = DockStyle.Bottom;
            this._buttons.FlowDirection = FlowDirection.RightToLeft;
            this._buttons.Height = 36;
            this.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(10) });
            this.Controls.Add(this._buttons);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            string result = null;
            return Show(1, owner, text, caption, null, buttons, null, icon, null, true, null, null, ref result, null);
        }

        /// <summary>
        /// Shows the box and returns the button's result. <paramref name="otherButtons"/> renames
        /// buttons ("cancelButton=Ignore"); <paramref name="result"/> gets the pressed button's
        /// text; closing the box by its title bar returns <paramref name="closeButtonResult"/>.
        /// </summary>
        public static DialogResult Show(int style, IWin32Window owner, string text, string caption, string details,
            MessageBoxButtons? buttons, string otherButtons, MessageBoxIcon? icon, Font font, bool showInTaskbar,
            Icon formIcon, Image image, ref string result, DialogResult? closeButtonResult)
        {
            using (frmMessageBox box = new frmMessageBox(details == null ? text : text + "\n\n" + details, caption))
            {
                box._closeButtonResult = closeButtonResult;
                box.ShowInTaskbar = showInTaskbar;
                if (font != null) { box.Font = font; }
                if (formIcon != null) { box.Icon = formIcon; }
                if (image != null) { box.BackgroundImage = image; }
                switch (buttons ?? MessageBoxButtons.OK)
                {
                    case MessageBoxButtons.OKCancel: box.AddButtons(DialogResult.OK, DialogResult.Cancel); break;
                    case MessageBoxButtons.RetryCancel: box.AddButtons(DialogResult.Retry, DialogResult.Cancel); break;
                    case MessageBoxButtons.YesNo: box.AddButtons(DialogResult.Yes, DialogResult.No); break;
                    case MessageBoxButtons.YesNoCancel: box.AddButtons(DialogResult.Yes, DialogResult.No, DialogResult.Cancel); break;
                    case MessageBoxButtons.AbortRetryIgnore: box.AddButtons(DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore); break;
                    default: box.AddButtons(DialogResult.OK); break;
                }
                foreach (string rename in (otherButtons ?? "").Split(new[] { '&' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = rename.Split('=');
                    Control button = box._buttons.Controls[parts[0]];
                    if (button != null && parts.Length == 2) { button.Text = parts[1]; }
                }
                DialogResult dr = box.ShowDialog(owner);
                foreach (Control button in box._buttons.Controls)
                {
                    if (dr.Equals(button.Tag)) { result = button.Text; }
                }
                return dr;
            }
        }

        private void AddButtons(params DialogResult[] results)
        {
            // Added right to left, so the last is added first.
            for (int i = results.Length - 1; i >= 0; i--)
            {
                DialogResult value = results[i];
                Button button = new Button { Text = value.ToString(), Tag = value, Name = value.ToString().ToLowerInvariant() + "Button" };
                button.Click += delegate
                {
                    this._answered = true;
                    this.DialogResult = value;
                };
                this._buttons.Controls.Add(button);
            }
            this.AcceptButton = (Button)this._buttons.Controls[this._buttons.Controls.Count - 1];
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!this._answered && this._closeButtonResult.HasValue && e.CloseReason == CloseReason.UserClosing)
            {
                this.DialogResult = this._closeButtonResult.Value;
            }
            base.OnFormClosing(e);
        }
    }
}
