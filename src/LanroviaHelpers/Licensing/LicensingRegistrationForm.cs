/*
 * Asks for a registration code, with the texts of LicensingSettings. OK with an empty code shows
 * the missing-key message and keeps the dialog open.
 */
using System;
using System.Windows.Forms;

namespace Jalteren.LanroviaHelpers.Licensing
{
	internal class LicensingRegistrationForm : Form
	{
		/// <summary>
		/// Set by the constructor and again by Display; btnOK_Click reads it for the missing-key
		/// message and its caption.
		/// </summary>
		private LicensingSettings m_LicensingSettings;

		private System.Windows.Forms.Label lblUnlockCode;
		private System.Windows.Forms.TextBox txtUnlockCode;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public LicensingRegistrationForm(LicensingSettings settings)
		{
			m_LicensingSettings = settings;
			InitializeComponent();
		}

		/// <summary>
		/// Shows the dialog; returns true when it is cancelled, else false with the code entered.
		/// </summary>
		public bool Display(LicensingSettings settings, ref string licenseKey)
		{
			// Each call replaces the settings, so the captions and the warning in btnOK_Click come
			// from the same object.
			m_LicensingSettings = settings;
			// CaptionBase is a format string that receives the application name as {0}.
			this.Text = string.Format(settings.LicensingRegistrationForm_CaptionBase, settings.MsgTextApplicationName);
			this.lblUnlockCode.Text = settings.LicensingRegistrationForm_lblUnlockCode;
			this.btnOK.Text = settings.LicensingRegistrationForm_btnOK;
			this.btnCancel.Text = settings.LicensingRegistrationForm_btnCancel;

			// btnOK has no DialogResult of its own, so OK comes back only when btnOK_Click sets
			// it; Esc, Cancel or closing the window all return true.
			if (this.ShowDialog() != DialogResult.OK)
				return true;

			// The text is trimmed the same way btnOK_Click checks it, so the key handed back is
			// never empty.
			licenseKey = this.txtUnlockCode.Text.Trim();
			return false;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblUnlockCode = new System.Windows.Forms.Label();
			this.txtUnlockCode = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblUnlockCode
			// 
			this.lblUnlockCode.Location = new System.Drawing.Point(12, 16);
			this.lblUnlockCode.Name = "lblUnlockCode";
			this.lblUnlockCode.Size = new System.Drawing.Size(112, 20);
			this.lblUnlockCode.TabIndex = 0;
			// 
			// txtUnlockCode
			// 
			this.txtUnlockCode.Location = new System.Drawing.Point(128, 14);
			this.txtUnlockCode.Name = "txtUnlockCode";
			this.txtUnlockCode.Size = new System.Drawing.Size(208, 20);
			this.txtUnlockCode.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(180, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(261, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			// 
			// LicensingRegistrationForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(348, 82);
			this.Controls.Add(this.lblUnlockCode);
			this.Controls.Add(this.txtUnlockCode);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicensingRegistrationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Whitespace alone counts as empty, and returning without a DialogResult keeps the
			// modal dialog open.
			if (this.txtUnlockCode.Text.Trim().Length == 0)
			{
				MessageBox.Show(m_LicensingSettings.LicensingRegistrationForm_MissingLicenseKey, m_LicensingSettings.MsgTextApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			this.DialogResult = DialogResult.OK;
		}
	}
}
