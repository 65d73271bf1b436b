/*
 * Tells the user how much of the trial is left, or that it has expired, with the texts of the
 * manager's LicensingSettings. Register runs the manager's registration; Buy opens the purchase
 * page in the default browser.
 */
using System;
using System.Windows.Forms;
using Jalteren.Helpers;

namespace Jalteren.LanroviaHelpers.Licensing
{
	internal class LicensingTrialPeriodForm : Form
	{
		/// <summary>
		/// Supplies the settings, the days left, the registration run and the purchase URL.
		/// </summary>
		private LicensingMgr m_LicensingMgr;

		private System.Windows.Forms.Label lblInfo;
		/// <summary>
		/// btnOK is both AcceptButton and CancelButton and carries DialogResult.OK, so Enter, Esc
		/// and a click on it all close the dialog.
		/// </summary>
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnRegister;
		private System.Windows.Forms.Button btnBuy;

		public LicensingTrialPeriodForm(LicensingMgr licensingMgr, bool expired)
		{
			m_LicensingMgr = licensingMgr;
			InitializeComponent();

			LicensingSettings settings = licensingMgr.Settings;
			// CaptionBase receives the application name as {0} and the expired or trial text as
			// {1}.
			this.Text = string.Format(settings.LicensingTrialPeriodForm_CaptionBase, settings.MsgTextApplicationName,
				expired ? settings.LicensingTrialPeriodForm_ExpiredText : settings.LicensingTrialPeriodForm_TrialText);
			// Expired shows fixed text; otherwise lblInfoBase is formatted with the application
			// name and the days left that the licence library reports.
			if (expired)
				this.lblInfo.Text = settings.LicensingTrialPeriodForm_lblInfoExpired;
			else
				this.lblInfo.Text = string.Format(settings.LicensingTrialPeriodForm_lblInfoBase, settings.MsgTextApplicationName, licensingMgr.TrialPeriodRemaining);
			this.btnOK.Text = settings.LicensingTrialPeriodForm_btnOK;
			this.btnRegister.Text = settings.LicensingTrialPeriodForm_btnRegister;
			this.btnBuy.Text = settings.LicensingTrialPeriodForm_btnBuy;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblInfo = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnRegister = new System.Windows.Forms.Button();
			this.btnBuy = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new System.Drawing.Point(12, 12);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(320, 72);
			this.lblInfo.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(96, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			// 
			// btnRegister
			// 
			this.btnRegister.Location = new System.Drawing.Point(176, 96);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(75, 23);
			this.btnRegister.TabIndex = 2;
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// btnBuy
			// 
			this.btnBuy.Location = new System.Drawing.Point(256, 96);
			this.btnBuy.Name = "btnBuy";
			this.btnBuy.Size = new System.Drawing.Size(75, 23);
			this.btnBuy.TabIndex = 3;
			this.btnBuy.Click += new System.EventHandler(this.btnBuy_Click);
			// 
			// LicensingTrialPeriodForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(344, 130);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnRegister);
			this.Controls.Add(this.btnBuy);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicensingTrialPeriodForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
		#endregion

		#region event handlers

		private void btnRegister_Click(object sender, EventArgs e)
		{
			// Register may show its dialog several times; this form closes only on success,
			// otherwise it stays open so the user can buy or try again.
			if (m_LicensingMgr.Register())
				this.Close();
		}

		private void btnBuy_Click(object sender, EventArgs e)
		{
			// Buy leaves this dialog open, so the user can register after purchasing.
			WebHelpers.NavigateToURL(m_LicensingMgr.Settings.PurchaseURL);
		}

		#endregion
	}
}
