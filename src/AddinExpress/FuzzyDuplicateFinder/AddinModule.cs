using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

using AddinExpress.MSO;

using ADXCOMMON = AddinExpress.AddIns.Common;
using ADX_LOC_XL = AddinExpress.FuzzyDuplicateFinder.Localization;

namespace AddinExpress.FuzzyDuplicateFinder
{
	/// <summary>
	///   Represents the Add-in Express Excel add-in module class
	/// </summary>
	/// <remarks>
	///   Warning! Only one Add-in Express module is allowed per project.
	/// </remarks>
	[ProgId("xlFuzzyDuplicateFinder.AddinModule")]
	[Guid("E1589C19-D040-4BD5-9280-4BAE0F64AF41")] 
    public class AddinModule : ADXAddinModule, ADXCOMMON.IMainModule
	{
		private AddinManager manager;
        private bool isBuyNowShouldBeShown;

		#region ADX Designer generated code
		private AddinExpress.MSO.ADXRibbonTab adxRibbonTab1;
		private System.ComponentModel.IContainer components;
		private AddinExpress.MSO.ADXExcelAppEvents excelEvents; 
        /// <summary>
        /// applyLanguage must follow InitializeComponent, because it overwrites the designer
        /// captions with localized ones. The manager is created last, once the tab and events
        /// exist.
        /// </summary>
        public AddinModule()
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			InitializeComponent();
			applyLanguage();

			manager = new AddinManager(this);
			RegisterForAllUsers = false;
		}

        private void applyLanguage()
        {
            base.AddinName = Localization.ui.AddinName;
            adxRibbonTab1.Caption = Localization.ui.adxRibbonTabCaption;
        }
        
        #region Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.excelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
			// 
			// adxRibbonTab1
			// 
			this.adxRibbonTab1.Caption = "Ixnenex Data";
			this.adxRibbonTab1.Id = "TabIxnenex";
			this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
			this.adxRibbonTab1.Shared = true;
			// 
			// excelEvents
			// 
			this.excelEvents.WorkbookActivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.excelEvents_WorkbookActivate);
			// 
			// AddinModule
			// 
			this.AddinName = "Ixnenex Fuzzy Duplicate Finder for Microsoft Excel";
			this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
			this.Namespace = "http://schemas.add-in-express.com/excel/customui";
			this.OnRibbonBeforeCreate += new AddinExpress.MSO.ADXRibbonBeforeCreate_EventHandler(this.AddinModule_OnRibbonBeforeCreate);
			this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);

		}
		#endregion

		/// <summary>
		///   Registers the add-in with Excel 
		/// </summary>
		[ComRegisterFunctionAttribute]
		public static void AddinRegister(Type t)
		{
			AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
		}

		/// <summary>
		///   Unregisters the add-in
		/// </summary>
		[ComUnregisterFunctionAttribute]
		public static void AddinUnregister(Type t)
		{
			AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
		}

		/// <summary>
		///   Provides the current instance of AddinModule class
		/// </summary>
		public static AddinModule CurrentInstance
		{
			get { return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule; }
		}

		/// <summary>
		///  An Interop application object
		/// </summary>
		public Excel._Application ExcelApp
		{
			get	{return this.HostApplication as Excel._Application;}
		}

		/// <summary>
		///   An object that enables you to handle the workbook-related Excel object model events. 
		///   This object is a sender of the corresponding events in the AddinModule class
		/// </summary>
		public AddinExpress.MSO.ADXExcelAppEvents GetEvents()
		{
			return excelEvents;
		}

		/// <summary>
		///   An instance of the Add-in Express add-in module in your code
		/// </summary>
		public AddinExpress.MSO.ADXAddinModule Instance
		{
			get	{return this;}
		}

		/// <summary>
		///   Creates the ribbon controls.
		/// </summary>
		private void CreateRibbon()
		{
			// Called for every ribbon before creation; the manager's flags keep controls from
			// being duplicated.
			if (manager != null)
				manager.GetRibbonTab(this.adxRibbonTab1);
		}

		/// <summary>
		///   Returns the object implementing the IContainer interface - holds any component-derived objects (commands, events, etc.).
		///   Creates an empty container when no components have been added
		/// </summary>
		public override System.ComponentModel.IContainer GetContainer()
		{
			// Created lazily, so controls added by the manager always have a container even before
			// designer components exist.
			if (components == null)
				components = new System.ComponentModel.Container();
			return components;
		}
		
		private void AddinModule_OnRibbonBeforeCreate(object sender, string ribbonId)
		{
			CreateRibbon();
		}

		public override void UninstallControls()
		{
			base.UninstallControls();
		}

		#endregion //ADX Designer generated code

		private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
		{
		    var app = ExcelApp;
		    var b = app.UserControl;

		    // Defers the buy-now prompt until a workbook is active, instead of showing it during
		    // startup.
		    isBuyNowShouldBeShown = true;
		}

		private void excelEvents_WorkbookActivate(object sender, object hostObj)
		{
			if (isBuyNowShouldBeShown)
			{
				// Cleared first, so the prompt appears at most once per session, even if the check
				// re-enters or fails.
				isBuyNowShouldBeShown = false;
				ADXCOMMON.AdxThreadInfoCheck check = new ADXCOMMON.AdxThreadInfoCheck(true);
				check.Execute(Consts.GetThreadInfoProperties(), ADXCOMMON.AdxThreadInfoCheck.DialogueMode.ShowBuyNow, ADXCOMMON.DisplayModeParameters.Instance);
			}
		}
	}
}
