/*
 * Creates one COM loader object when constructed, exposes flags and a day count read from its
 * properties, and shows about and trial dialogs that receive that object with product constants.
 * Method1 runs on the object right after creation, and Dispose calls Method3 before releasing it.
 * Each dialog gets its support address from GenerateSupportMail, which builds a mail URI from the
 * assembly version, Excel details and locale names.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using System.Reflection;
using IxnenexFDFLoaderLib;
using AddinExpress.AddIns.Common.XL;

namespace AddinExpress.FuzzyDuplicateFinder
{
    internal class AdxThreadInfo : IDisposable
    {
        #region COM Interop
/* COM Interop */
		[DllImport("kernel32.dll", EntryPoint = "GetUserDefaultLCID", ExactSpelling = true)]
		public static extern int GetUserDefaultLCID (); // just a simple P/Invoke call to a Win32 function
        #endregion

        /// <summary>
        /// Stays null when creation fails; the properties and Dispose check for null, so the
        /// instance stays usable without it.
        /// </summary>
        private IxnenexFDFLoaderLib.IxnenexFDFLoaderClass appObject = null;

		internal IxnenexFDFLoaderLib.IxnenexFDFLoaderClass AppObject
		{
			get { return appObject; }
		}

   
		internal bool RegisteredVersion
		{
			// True only when the object exists and both Property3 and Property4 are true;
			// ActivatedVersion checks Property4 alone, so it can be true while this is false.
			get { return (appObject != null)&&(appObject.Property3 && appObject.Property4); }
		}

		internal int TrialDays
		{
			get { return (appObject == null) ? 0 : appObject.Property7; }
		}

		internal AdxThreadInfo() 
		{
			// Any exception from creating the object is caught and shown in a message box, leaving
			// appObject null.
			try 
            {
				appObject = new IxnenexFDFLoaderLib.IxnenexFDFLoaderClass();
			} 
            catch 
            {
				MessageBox.Show(Consts.msgAdxThreadError, Consts.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				appObject = null;
			}
			// Method1 runs only after a successful creation, with the key and prefix constants.
			if (appObject != null)
				appObject.Method1(Consts.ProtKey, Consts.ProductKeyPrefix);
		}
    

		void IDisposable.Dispose()
		{
			if (appObject != null)
			{
				// Method3 must come before ReleaseComObject, since the object cannot be called
				// through this reference once released.
				appObject.Method3();
				Marshal.ReleaseComObject(appObject);
			}
		}

		internal DialogResult ShowAboutForm(AddinModule module, bool firstStartCl)
		{
			Assembly thisApplication = Assembly.GetExecutingAssembly();
			string version = thisApplication.GetName().Version.ToString();      
			
			AddIns.Templates.RegistratorInfo r =  new AddIns.Templates.RegistratorInfo(
				("IxneNex.com " + Consts.ProductName),GenerateSupportMail(),
			Consts.ProductHomePage,
			Consts.ProductBuyPage,
			version, //only lib version here
			Consts.HelpFilename,
			appObject,
			null);
		
			AddIns.Templates.aboutForm f = new AddIns.Templates.aboutForm(r);
			// ShowDialog blocks until the form closes; its result is kept so it can be returned
			// after disposal.
			DialogResult dr = f.ShowDialog();
			if (f != null)
			{
				f.Dispose();
				f = null;
			}
			return dr;
		}

        internal DialogResult ShowTrialForm(AddinModule module)
        {			
			AddIns.Templates.RegistratorInfo r =  new AddIns.Templates.RegistratorInfo(
                ("IxneNex.com " + Consts.ProductName), GenerateSupportMail(),
			Consts.ProductHomePage,
			Consts.ProductBuyPage,
			Consts.ProductUninstallCode,
			Consts.HelpFilename,
			appObject,
			null);
		
			AddIns.Templates.trialForm f = new AddIns.Templates.trialForm(r);
			DialogResult dr = f.ShowDialog();
			if (f != null)
			{
				f.Dispose();
				f = null;
			}
			return dr;			
        }

		/// <summary>
		/// Builds the same RegistratorInfo and dialog as the overload above.
		/// </summary>
		internal DialogResult ShowTrialForm()
        {			
			AddIns.Templates.RegistratorInfo r =  new AddIns.Templates.RegistratorInfo(
                ("IxneNex.com " + Consts.ProductName), GenerateSupportMail(),
			Consts.ProductHomePage,
			Consts.ProductBuyPage,
			Consts.ProductUninstallCode, 
			Consts.HelpFilename,
			appObject,
			null);
		
			AddIns.Templates.trialForm f = new AddIns.Templates.trialForm(r);
			DialogResult dr = f.ShowDialog();
			if (f != null)
			{
				f.Dispose();
				f = null;
			}
			return dr;			
        }

		internal bool ActivatedVersion
		{
			get { return (appObject != null)&&(appObject.Property4); }
		}

        internal string GenerateSupportMail()
        {
            // With group "Tools" the label becomes ProductName + " (Tools)".
            string productName = Consts.g_LogicalGroupmName;
            // An empty group name falls back to the plain "IxneNex.com" product label; otherwise
            // the group is appended in parentheses.
            productName = productName.Length > 0 ? Consts.ProductName + " (" + productName + ")" : "IxneNex.com " + Consts.ProductName; 

			string mailURI = string.Empty;

            Assembly thisApplication = Assembly.GetExecutingAssembly();
            string version = thisApplication.GetName().Version.ToString();

            // Read once so subject and body pick the same RegSuffixes entry, indexed by this bool.
            bool activatedVersion = ActivatedVersion;
            // Arguments are the support address, an escaped subject with label, suffixed version
            // and Excel version, and an escaped body adding Excel name, a 64-bit marker, service
            // pack, a MUI Pack note when install and UI language IDs differ, Excel culture, OS
            // version and user locale.
            mailURI = string.Format(Consts.SupporEmailRequestURI, Consts.SupportMailAddress,
                Uri.EscapeUriString(string.Format("{0} version {1}/{2}", productName, version + Consts.RegSuffixes[activatedVersion], adxExcelUtils.Application.ProductVersion)),
                Uri.EscapeUriString(string.Format("{0} ({1})\n{2}{3} ({4}) {5}, {6}Locale - {7}\n{8}, User locale - {9}", productName, version + Consts.RegSuffixes[activatedVersion],
                adxExcelUtils.Application.ProductName, adxExcelUtils.Application.Is64bit ? " 64-bit" : String.Empty, adxExcelUtils.Application.ProductVersion, adxExcelUtils.Application.ProductServicePack,
                adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDInstall) != adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI) ? "MUI Pack " : String.Empty,
                adxExcelUtils.Application.excelCulture.EnglishName,
                System.Environment.OSVersion.VersionString, new System.Globalization.CultureInfo(GetUserDefaultLCID()).EnglishName)
                )
                );
            

			return mailURI;
        }
    }
}
