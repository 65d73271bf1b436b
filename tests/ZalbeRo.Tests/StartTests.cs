/*
 * Checks how the add-in connects to the map application and how the licence library gates each
 * command. Each test builds an AddIn and sets OnDialog to answer the licence forms, and
 * LicensingSettings supplies the expected captions, messages and URLs. Every test expects the
 * trial to have expired, so a command reaches a licence dialog and never its own form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalteren.LanroviaHelpers.Licensing;
using Jalteren.ZalbeRo;
using Xunit;

namespace ZalbeRo.Tests
{
	/// <summary>
	/// The add-in as MapPoint starts it, and the licence gate in front of each command.
	/// </summary>
	public class StartTests
	{
		/// <summary>
		/// Used only for the expected texts and URLs.
		/// </summary>
		private static readonly LicensingSettings Settings = new LicensingSettings();

		[Fact]
		public void ConnectingAddsTheCommandsToTheToolsMenu()
		{
			using (AddIn addIn = new AddIn())
			{
				// Connecting stores the Connect object in Connect_Internal.obj, and disposing
				// AddIn clears it, as checked after the using block.
				Assert.Same(addIn.Connect, Connect_Internal.obj);
				Assert.Same(addIn.Application, addIn.Connect.MapPointApplication);
				// Two commands, in this order; the tests below invoke them by index.
				Assert.Equal(new[] { "&Import GIS Data...", "Shape &Property Viewer" }, addIn.Application.Commands.Select(command => command.DisplayName));
				Assert.All(addIn.Application.Commands, command => Assert.Same(addIn.Connect, command.Target));
			}
			Assert.Null(Connect_Internal.obj);
		}

		/// <summary>
		/// The licence library refuses, so each command shows the expired trial and opens nothing.
		/// </summary>
		[Fact]
		public void EachCommandStopsAtTheExpiredTrial()
		{
			using (AddIn addIn = new AddIn())
			{
				List<string> dialogs = new List<string>();
				addIn.OnDialog = form =>
				{
					// Records each licence form's caption and info text, then closes it so the
					// command returns.
					dialogs.Add(form.Text + ": " + AddIn.Get<Label>(form, "lblInfo").Text);
					form.Close();
				};

				foreach (MapPoint.Command command in addIn.Application.Commands)
					command.Invoke();

				// The caption is the settings' base format filled with the application name and
				// the expired text.
				string expired = string.Format(Settings.LicensingTrialPeriodForm_CaptionBase, Settings.MsgTextApplicationName, Settings.LicensingTrialPeriodForm_ExpiredText)
					+ ": " + Settings.LicensingTrialPeriodForm_lblInfoExpired;
				Assert.Equal(new[] { expired, expired }, dialogs);
				Assert.Empty(addIn.Messages);
				Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), form => form is ImportForm || form is ShapePropertyViewer);
			}
		}

		/// <summary>
		/// Register on the trial form asks for a code: none is missing, any is refused, up to the
		/// manager's MaxRetries.
		/// </summary>
		[Fact]
		public void RegisterRefusesEveryCodeUpToMaxRetries()
		{
			using (AddIn addIn = new AddIn())
			{
				int registrations = 0;
				addIn.OnDialog = form =>
				{
					if (form is LicensingRegistrationForm)
					{
						TextBox code = AddIn.Get<TextBox>(form, "txtUnlockCode");
						Button ok = AddIn.Get<Button>(form, "btnOK");
						// Only the first form gets an OK with an empty box, which gives the single
						// missing-key message; every form's last OK is refused, with one failure
						// message each.
						if (registrations++ == 0)
						{
							ok.PerformClick();
							code.Text = "ABCD-1234";
						}
						ok.PerformClick();
					}
					else
					{
						// On the trial form, Register opens the registration forms; the trial form
						// is closed afterwards.
						AddIn.Get<Button>(form, "btnRegister").PerformClick();
						form.Close();
					}
				};

				addIn.Application.Commands[0].Invoke();

				// Registration forms keep coming until MaxRetries of them have been shown.
				Assert.Equal(LicensingSingleton.GetInstance().MaxRetries, registrations);
				Assert.Equal(new[] { Settings.LicensingRegistrationForm_MissingLicenseKey }
					.Concat(Enumerable.Repeat(Settings.MsgTextRegistrationFailed, registrations)), addIn.Messages);
				// After every refusal the key is still the trial licence.
				Assert.Equal(LicensingSingleton.GetInstance().TrialLicense, LicensingSingleton.GetInstance().LicenseKey);
			}
		}

		[Fact]
		public void BuyOpensThePurchasePage()
		{
			using (Shell shell = new Shell())
			using (AddIn addIn = new AddIn())
			{
				addIn.OnDialog = form =>
				{
					AddIn.Get<Button>(form, "btnBuy").PerformClick();
					form.Close();
				};

				addIn.Application.Commands[1].Invoke();

				// Commands[1] is the viewer command; Buy on its trial form opens the purchase URL
				// through the shell.
				Assert.Equal(Settings.PurchaseURL, shell.Opened());
			}
		}
	}
}
