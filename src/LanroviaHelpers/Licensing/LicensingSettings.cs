using System;

namespace Jalteren.LanroviaHelpers.Licensing
{
	/// <summary>
    /// A class that represents the Licensing product information.
	/// </summary>
	public class LicensingSettings
	{
        /// <summary>
		/// The Time Period, in days, in which the trial will be active.
		/// </summary>
        public int TrialLength = 10;

		/// <summary>
		/// The name that will be shown in the License Details Registation form.
		/// </summary>
        public string MsgTextApplicationName = "Jalteren Data Import Utility";

		/// <summary>
		/// The message that will be shown if the application has been successfully registered.
		/// </summary>
        public string MsgTextRegistrationOK = "Thank you for purchasing our product.";
		
		/// <summary>
		/// The message that will be shown if the application has not been successfully registered.
		/// </summary>
        public string MsgTextRegistrationFailed = "You entered an invalid license key.\n\nMake sure that you are entering the correct name and license key.\n\nIf this message persists, please e-mail support@vendor.example or call (555) 555-0100.";

        /// <summary>
        /// The message that will be shown if the system has detected a modified registry machine key.
        /// </summary>
        public string MsgTextRegistryModified = "The application has detected a registry fault that will prevent it from running.\nGo to www.vendor.example/purchase to receive a registration key.";

        /// <summary>
        /// The URL that will be opened to get additional information about the product. 
        /// Can be a URL to the product purchase website or the vendors website.
        /// </summary>
        public string PurchaseURL = "http://www.vendor.example/purchase";

        public string LicensingRegistrationForm_CaptionBase = "{0} Registration";
		public string LicensingRegistrationForm_btnOK = "OK";
		public string LicensingRegistrationForm_btnCancel = "Cancel";
        public string LicensingRegistrationForm_lblUnlockCode = "&Registration Code:";
		public string LicensingRegistrationForm_MissingCustomerName = "You must enter a Customer Name.";
		public string LicensingRegistrationForm_MissingLicenseKey = "You must enter a valid Licensing Key.";

        public string LicensingTrialPeriodForm_CaptionBase = "{0} - {1}";
		public string LicensingTrialPeriodForm_TrialText = "Trial Version";
		public string LicensingTrialPeriodForm_ExpiredText = "Trial Expired";
		public string LicensingTrialPeriodForm_btnOK = "OK";
		public string LicensingTrialPeriodForm_btnRegister = "Register";
		public string LicensingTrialPeriodForm_btnBuy = "Buy";
        public string LicensingTrialPeriodForm_lblInfoBase = "Thank you for trying {0}.\n\nYour evaluation period will expire in {1} days.";
        public string LicensingTrialPeriodForm_lblInfoExpired = "Your evaluation period has expired.\n\nPlease register your copy.";
	}
}
