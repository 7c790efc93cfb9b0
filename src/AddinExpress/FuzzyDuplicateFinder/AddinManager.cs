/*
 * Connects the fuzzy-finder task pane to the Excel add-in's lifecycle and ribbon. The constructor
 * stores itself as the shared instance, registers with the enable-buttons manager and subscribes
 * to the module's lifecycle events. Those handlers set up Excel utilities and culture, create and
 * dispose the task-pane manager, and dispose settings. GetRibbonTab, GetRibbonGroup and
 * GetRibbonBox add buttons whose clicks all go to doClick, which runs a chain of host checks
 * before ShowFinder. ShowFinder and HideFinder keep Settings.btnFinderPressed in step with the
 * pane's Visible state.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using ADXCOMMON = AddinExpress.AddIns.Common;
using ADXXL = AddinExpress.AddIns.XL;
using ADXXLCONDITIONS = AddinExpress.AddIns.XL.LaunchConditions;
using ADXTPLLOC = AddinExpress.AddIns.Templates.Localization;

using ADXMSO = AddinExpress.MSO;
using ADXXL2 = AddinExpress.XL;

using ADXADDIN = AddinExpress.FuzzyDuplicateFinder;

using global::AddIns.Templates.Statistic;

namespace AddinExpress.FuzzyDuplicateFinder
{
	#region AddinManager
	
	internal class AddinManager : ADXCOMMON.IModule
	{
		/// <summary>
		/// Filled lazily from module.HostApplication by doClick or ShowFinder. While it is still
		/// null, IsOpenWBExists reports false.
		/// </summary>
		private Microsoft.Office.Interop.Excel._Application xlApp = null;
		private ADXMSO.ADXAddinModule module = null;
		private ADXMSO.ADXExcelAppEvents events = null;

		/// <summary>
		/// Assigned by the constructor and returned by Getinstance. It is null until an
		/// AddinManager has been built.
		/// </summary>
		private static AddinManager instance;
		/// <summary>
		/// Created on first read and then shared; Settings returns this same object.
		/// </summary>
		public AddinSettings addinSettings
		{
			get
			{
				if (null == _addinSettings)
				{
					_addinSettings = new AddinSettings();
				}
				return _addinSettings;
			}
		}
		
		private ADXMSO.ADXRibbonButton ribbonButton1;
		private ADXMSO.ADXRibbonButton ribbonButton2;
		private ADXMSO.ADXRibbonMenuSeparator menuSeparator1;
		private ADXMSO.ADXRibbonMenuSeparator menuSeparator2;
		private ADXMSO.ADXRibbonGroup ribbonGroup;
		/// <summary>
		/// ribbonCreated stops GetRibbonGroup from adding a second button. ribbonCreated1 and
		/// ribbonCreated2 are set when the two menu buttons are added, and GetRibbonBox does no
		/// work once both are set.
		/// </summary>
		private bool ribbonCreated = false;
		private bool ribbonCreated1 = false;
		private bool ribbonCreated2 = false;
		/// <summary>
		/// ShowFinder sets this to true when it opens the pane; nothing in this class sets it back.
		/// </summary>
		internal bool enableTaskPane = false;

		#region Logger
		/// <summary>
		/// Fixed to false, so every !IsCollection branch in this class runs and the logger is built
		/// with false for this flag.
		/// </summary>
		internal static bool IsCollection
		{
			get
			{
				return false;
			}
		}
		private AddinSettings _addinSettings;
		static ADXCOMMON.Logger logger;
		public static ADXCOMMON.Logger Logger
		{
			get
			{
				if (null == logger)
				{
					// Built on first use from the product name and the executing assembly's full
					// four-part version string.
					logger = new ADXCOMMON.Logger(Localization.strings.ProductName, Assembly.GetExecutingAssembly().GetName().Version.ToString(), IsCollection, true);
				}
				return logger;
			}
		}
		#endregion //Logger

		internal bool IsOpenWBExists
		{
			get
			{
				if(xlApp != null)
				{
					Microsoft.Office.Interop.Excel.Workbooks xlWBs = null;
					// The Workbooks collection is a COM object fetched only for its count. The
					// finally releases it even on the return path, so its runtime wrapper does not
					// hold the reference until garbage collection.
					try
					{
						xlWBs = xlApp.Workbooks as Microsoft.Office.Interop.Excel.Workbooks;
						return xlWBs.Count > 0;
					}
					finally
					{
						if(xlWBs != null)
							Marshal.ReleaseComObject(xlWBs);
						xlWBs = null;
					}
				}
				else
					return false;
			}
		}
		
		internal ADXXL2.ADXExcelTaskPanesCollectionItem TaskPaneItem
		{
			get
			{
				// Gets the xlFinderTaskPane item from the shared pane manager. The callback sets
				// right docking, splitter size 6, drag limited to left or right drops, a close
				// button, no hidden state and restore from minimized.
				return ADXCOMMON.XlTaskPanesManager.GetItem(typeof (ADXADDIN.xlFinderTaskPane), delegate (ADXXL2.ADXExcelTaskPanesCollectionItem item)
				{
					item.SplitterSize = 6;
					item.RestoreFromMinimizedState = true;
					item.Position = ADXXL2.ADXExcelTaskPanePosition.Right;
					item.IsHiddenStateAllowed = false;
					item.AllowedDropPositions = ADXXL2.ADXExcelAllowedDropPositions.Left | ADXXL2.ADXExcelAllowedDropPositions.Right;
					item.IsDragDropAllowed = true;
					item.RegionBorder = ADXXL2.ADXRegionBorderStyle.None;
					item.CloseButton = true;
				});
			}
		}

		internal AddinSettings Settings
		{
			get
			{
				return addinSettings;
			}
		}

		internal ADXXL.adxExcelUtils ExcelUtils
		{
			get { return ADXXL.adxExcelUtils.Application; }
		}
        
		#region Constructor
		internal static AddinManager Getinstance()
		{
			return instance;
		}

		public static string OptionsKey
		{
			get
			{
                return ADXCOMMON.adxRegSettings.GetOptionsRegistryKey(Localization.strings.ProductName, string.Empty);
			}
		}
        
		internal ADXMSO.ADXAddinModule Module
		{
			get { return module; }
		}
        
		//Constructor
		internal AddinManager(ADXCOMMON.IMainModule mainModule)
		{
            // Display-mode parameters come from the same options registry key that OptionsKey
            // returns. They are read before the buttons manager is initialized with the main
            // module.
            ADXCOMMON.DisplayModeParameters.Instance = new ADXCOMMON.DisplayModeParameters(ADXCOMMON.adxRegSettings.GetOptionsRegistryKey(Localization.strings.ProductName, string.Empty));
            ADXCOMMON.EnableButtonsManager.InitializeManager(mainModule);
            ADXCOMMON.EnableButtonsManager.Add(this);
			// Each construction overwrites this static, so Getinstance returns the most recently
			// built manager.
			instance = this;

			events = mainModule.GetEvents();

			module = mainModule.Instance;
			// The task-pane manager is initialized in the startup-complete handler and disposed in
			// the finalize handler. Settings are disposed in the begin-shutdown handler.
			module.AddinInitialize += new ADXMSO.ADXEvents_EventHandler(onModule_AddinInitialize);
			module.AddinStartupComplete += new ADXMSO.ADXEvents_EventHandler(onModule_AddinStartupComplete);
            module.AddinBeginShutdown += new ADXMSO.ADXEvents_EventHandler(onModule_AddinBeginShutdown);
			module.AddinFinalize += new ADXMSO.ADXEvents_EventHandler(onModule_AddinFinalize);		
		}
		#endregion //Constructor

		private void onModule_AddinInitialize(object sender, EventArgs e)
		{
			if (!IsCollection)
			{
				// The utilities must be initialized with the host before excelCulture is read on
				// the next line. After that, the add-in thread formats numbers and dates with
				// Excel's culture.
				ADXXL.adxExcelUtils.Initialize(module.HostApplication as Microsoft.Office.Interop.Excel._Application);
				Thread.CurrentThread.CurrentCulture = ADXXL.adxExcelUtils.Application.excelCulture;
			}
		}
		private void onModule_AddinStartupComplete(object sender, EventArgs e)
		{
			Microsoft.Office.Interop.Excel._Application xl = module.HostApplication as Microsoft.Office.Interop.Excel._Application;
			if (!IsCollection)
				ADXCOMMON.XlTaskPanesManager.Initialize();
			// The unsupported-version warning appears only when a user started Excel (UserControl
			// true); under automation, startup stays silent.
			if (xl != null && xl.UserControl && !IsCollection)
			{
				if (ADXXL.adxExcelUtils.Application.appVersion == ADXXL.ExcelVersion.v_unknown)
				{
					string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
					ADXCOMMON.Messages.ShowWarning(AddinImages.find_fuzzy_matches_all_16_64,
						String.Format(ADXTPLLOC.messages.NotSupportVersionFormat, Localization.strings.ProductName, version),
						Localization.strings.ProductNameShort);
					return;
				}
			}
		}
        private void onModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            // Goes through the lazy getter, so a settings object exists to dispose even if nothing
            // read it earlier.
            if (null != addinSettings)
                addinSettings.Dispose();
        }
		private void onModule_AddinFinalize(object sender, EventArgs e)
		{
			if (!IsCollection)
				ADXCOMMON.XlTaskPanesManager.Dispose();
		}
        
		private void onRibbonButton_Click(object sender, ADXMSO.IRibbonControl control, bool pressed)
		{
			doClick();
		}

		void ADXCOMMON.IModule.EnableButtons(bool enable)
		{
			enableButtons(enable);
		}

		private void enableButtons(bool enabled)
		{
			// The menu button created in GetRibbonBox for the duplicate menu replaces ribbonButton1,
			// so only the last created of those two follows enable requests.
			if(ribbonButton1 != null)
				ribbonButton1.Enabled = enabled;
			if(ribbonButton2 != null)
				ribbonButton2.Enabled = enabled;
		}

		private void doClick()
		{
			// A chain of gates, where each Deny or failed test returns without opening the pane.
			// The order is protected view, then the thread-info dialog (its result is ignored),
			// then the user-control test, the unknown-version warning, and the invalid-version and
			// SDI checks.
			if (ADXXLCONDITIONS.Check(AddinImages.find_fuzzy_matches_all_16_64, ADXADDIN.Localization.strings.ProductNameShort,
					ADXXLCONDITIONS.lcKind.lcProtectedView) == ADXXLCONDITIONS.CheckResult.Deny)
				return;

			ADXCOMMON.AdxThreadInfoCheck check = new ADXCOMMON.AdxThreadInfoCheck(true);
			check.Execute(Consts.GetThreadInfoProperties(), ADXCOMMON.AdxThreadInfoCheck.DialogueMode.CheckAndShowAboutAndContinue, ADXCOMMON.DisplayModeParameters.Instance);

			if (!ADXXLCONDITIONS.IsUserControlWhenRibbonClick(ADXADDIN.Localization.strings.ProductNameShort))
				return;
			// Lazy fetch of the host. ShowFinder repeats the same fetch so it also works when
			// called without doClick.
			if (xlApp == null)
				xlApp = module.HostApplication as Microsoft.Office.Interop.Excel._Application;
			
			// The same unknown-version warning as at startup, shown on each click and ending the
			// click.
			if (ADXXL.adxExcelUtils.Application.appVersion == ADXXL.ExcelVersion.v_unknown)
			{
				string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				ADXCOMMON.Messages.ShowWarning(AddinImages.find_fuzzy_matches_all_16_64,
					String.Format(ADXTPLLOC.messages.NotSupportVersionFormat, Localization.strings.ProductName, version),
					Localization.strings.ProductNameShort);
				return;
			}

            if (ADXXLCONDITIONS.Check(AddinImages.find_fuzzy_matches_all_16_64,
                    Localization.strings.ProductNameShort,
                    ADXXLCONDITIONS.lcKind.lcInvalidVersion, ADXXLCONDITIONS.lcKind.lcSDI) == ADXXLCONDITIONS.CheckResult.Deny)
                return;

			this.ShowFinder();
		}
		
		/// <summary>
		/// Returns true only when the thread-info check passed and the pane was shown. It returns
		/// false on any denied condition, a null active sheet, or a failed check.
		/// </summary>
		internal bool ShowFinder()
		{
			bool bRes = false;
			DialogResult dlgRes = DialogResult.None;
			
			if (xlApp == null)
				xlApp = module.HostApplication as Microsoft.Office.Interop.Excel._Application;

            // Read before the checks and released on every way out; a null active sheet skips the
            // pane entirely.
            Object objactive = xlApp.ActiveSheet;

            if (ADXXLCONDITIONS.Check(AddinImages.find_fuzzy_matches_all_16_64,
                            ADXADDIN.Localization.strings.ProductNameShort,
                            ADXXLCONDITIONS.lcKind.lcThereAreMinimumOneWorksheet) == ADXXLCONDITIONS.CheckResult.Deny)
            {
                if (objactive != null)
                    Marshal.ReleaseComObject(objactive);
                return false;
            }

			// When the SDI condition denies, the user sees the WarningProtectedRange information
			// text and the method returns false.
			if (ADXXLCONDITIONS.Check(AddinImages.find_fuzzy_matches_all_16_64,
				string.Empty, ADXXLCONDITIONS.lcKind.lcSDI) == ADXXLCONDITIONS.CheckResult.Deny)
			{
				ADXCOMMON.Messages.ShowInformation(AddinImages.find_fuzzy_matches_all_16_64,
					ADXTPLLOC.messages.WarningProtectedRange,
					Localization.strings.ProductNameShort);
				if (objactive != null)
					Marshal.ReleaseComObject(objactive);
				return false;
			}

            if (objactive != null)
            {
                // The statistics instance is passed to the thread-info check. Only a passing check
                // leads to showing the pane; otherwise dlgRes stays None.
                if(new ADXCOMMON.AdxThreadInfoCheck(IsCollection).Execute(Consts.GetThreadInfoProperties(), Statistic.GetInstance()))
                    dlgRes = DialogResult.OK;

                ADXXL2.ADXExcelTaskPanesCollectionItem item = this.TaskPaneItem;

                if (dlgRes == DialogResult.OK)
                {
                    bRes = true;
                    Settings.btnFinderPressed = true;
                    enableTaskPane = true;
                    // Redraw of the active window is frozen while the pane appears and the launch
                    // is counted. The finally unfreezes it by passing IntPtr.Zero, even if showing
                    // throws.
                    WinAPI.APILockWindowUpdate(WinAPI.GetActiveWindow());
                    try
                    {
                        ADXCOMMON.XlTaskPanesManager.ShowTaskPane(item, true);
                        Statistic.Increase(Addin.FuzzyDuplicateFinder, IncreaseType.Launch);
                    }
                    finally
                    {
                        WinAPI.APILockWindowUpdate(IntPtr.Zero);
                    }
                }
                // Runs even when the check failed. An existing pane gets InitControls, and the
                // pressed flag is reset from the pane's actual Visible value, for example false if
                // it never showed.
                if (item.TaskPaneInstance != null)
                {
					((ADXADDIN.xlFinderTaskPane)item.TaskPaneInstance).InitControls();
                    Settings.btnFinderPressed = ((ADXADDIN.xlFinderTaskPane)item.TaskPaneInstance).Visible;
                }
					
                Marshal.ReleaseComObject(objactive);
            }
			return bRes;
		}
		
		/// <summary>
		/// When alreadyHides is true, only the pressed flag is cleared and the pane is left alone.
		/// Otherwise the flag is cleared, an existing pane is hidden, and the flag is then reread
		/// from the pane's Visible property.
		/// </summary>
		internal void HideFinder(bool alreadyHides)
		{
			if (!alreadyHides)
			{
				Settings.btnFinderPressed = false;
				ADXXL2.ADXExcelTaskPanesCollectionItem item = this.TaskPaneItem;
				if (item.TaskPaneInstance != null)
				{
					((ADXADDIN.xlFinderTaskPane)item.TaskPaneInstance).Hide();
					Settings.btnFinderPressed = ((ADXADDIN.xlFinderTaskPane)item.TaskPaneInstance).Visible;
				}
			}
			else
				Settings.btnFinderPressed = false;
		}

		/// <summary>
		/// Acts only when loaded as a COM add-in. The using block disposes the thread-info object,
		/// and the about form and help page appear only when the check reports isTimeToBuyNow as
		/// false.
		/// </summary>
		private void ShowHelpAbout()
		{
			if (module.StartMode == ADXMSO.ADXStartMode.ModeCOMAddIn)
			{
				using (ADXCOMMON.AdxThreadInfo threadInfo = new ADXCOMMON.AdxThreadInfo(Consts.GetThreadInfoProperties()))
				{
					bool isTimeToBuyNow;
					new ADXCOMMON.AdxThreadInfoCheck(false).Execute(threadInfo, out isTimeToBuyNow);
					if (!isTimeToBuyNow)
					{
						threadInfo.ShowAboutForm(true);
                        ADXCOMMON.adxHtmlHelp.ShowHelpWithHostVersion(Localization.strings.ProductHelpLink, ADXXL.adxExcelUtils.Application.HelpUrlOfficeVersion);
					}
				}
			}
		}

		public static void ShowMarketingNoticeIfNeeded()
		{
			// With IsCollection false, the notice check always runs. It uses the same thread-info
			// properties as the click checks.
			if (!IsCollection)
            {
                ADXCOMMON.Marketing.MarketingUtils.ShowMarketingNoticeIfNeeded(Consts.GetThreadInfoProperties());
            }
		}
		/// <summary>
		/// Creates a shared group for workbook ribbons and passes it straight to GetRibbonGroup.
		/// The Id set here is the one GetRibbonGroup tests, so the large button is added during
		/// this call.
		/// </summary>
		public void GetRibbonTab(ADXMSO.ADXRibbonTab tab)
		{
			ribbonGroup = new ADXMSO.ADXRibbonGroup(tab.Container);
			tab.Controls.Add(ribbonGroup);
			ribbonGroup.Shared = true;
			ribbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
			ribbonGroup.Ribbons = ADXMSO.ADXRibbons.msrExcelWorkbook;
            ribbonGroup.Caption = Localization.ui.adxRibbonGroupCaption;
			ribbonGroup.Id = "TabIxnenex_GroupDedupe";
			// The short-tab-names test uses the module's native window. When it is true, only the
			// tab caption is replaced; the group and its button are unaffected.
			if (ADXCOMMON.DPIUtils.IsShortRibbonTabNames(module.NativeWindowHandle))
            {
                tab.Caption = Localization.ui.adxRibbonTabCaption144;
            }
			ribbonGroup.Glyph = AddinImages.dedupe_group;
			GetRibbonGroup(ribbonGroup);
		}
		public void GetRibbonGroup(ADXMSO.ADXRibbonGroup group)
		{
			// Only the group with this fixed Id is accepted, and only once. A later call, or a
			// call with any other group, adds nothing.
			if (!ribbonCreated && group != null && group.Id == "TabIxnenex_GroupDedupe")
			{
                ribbonButton1 = new ADXMSO.ADXRibbonButton(module.GetContainer());
				group.Controls.Add(ribbonButton1);
                ribbonButton1.Caption = Localization.ui.adxRibbonButton1Caption;
                ribbonButton1.Id = "TabIxnenex_GroupDedupe_ButtonFindFuzzyMatches";
				ribbonButton1.Size = ADXMSO.ADXRibbonXControlSize.Large;
                ribbonButton1.ScreenTip = Localization.ui.adxRibbonButton1ScreenTip;
                ribbonButton1.SuperTip = Localization.ui.adxRibbonButton1SuperTip;
				ribbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
				ribbonButton1.Ribbons = ADXMSO.ADXRibbons.msrExcelWorkbook;
				ribbonButton1.OnClick += new ADXMSO.ADXRibbonOnAction_EventHandler(this.onRibbonButton_Click);
				ribbonButton1.Glyph = AddinImages.find_fuzzy_matches_all_16_64;

				ribbonCreated = true;
			}
		}
		public void GetRibbonBox(ADXMSO.ADXRibbonBox box)
		{
			// Once both menu buttons exist, later calls return at once. Until then, each box Id is
			// handled on its own.
			if (!ribbonCreated1 || !ribbonCreated2)
            {
                if (box != null)
				{
                    // Box Ids other than these two match no case and change nothing.
                    switch (box.Id)
                    {
                        case "TabIxnenexData_GroupDedupe_Box1":
					        for (int i = 0; i < box.Controls.Count; i++)
							{
						        // The button is added into the duplicate menu of another Ixnenex
						        // split button, found by its fixed Ids. If that menu is absent,
						        // nothing is added.
						        if (box.Controls[i] is ADXMSO.ADXRibbonSplitButton && (box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Id == "TabIxnenexData_GroupDedupe_DuplicateRemover")
								{
									for (int j = 0; j < (box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls.Count; j++)
									{
										if ((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] is ADXMSO.ADXRibbonMenu && ((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] as ADXMSO.ADXRibbonMenu).Id == "TabIxnenexData_GroupDedupe_MenuDuplicate")
										{
                                            // The separator is added before the button, so it
                                            // comes first in the menu's control order.
                                            menuSeparator1 = new ADXMSO.ADXRibbonMenuSeparator(module.GetContainer());
											((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] as ADXMSO.ADXRibbonMenu).Controls.Add(menuSeparator1);
                                            menuSeparator1.Id = "TabIxnenexData_GroupDedupe_SeparatorFindFuzzyMatches";
											menuSeparator1.Ribbons = ADXMSO.ADXRibbons.msrExcelWorkbook;
											
                                            ribbonButton1 = new ADXMSO.ADXRibbonButton(module.GetContainer());
                                            ((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] as ADXMSO.ADXRibbonMenu).Controls.Add(ribbonButton1);
                                            ribbonButton1.Caption = Localization.ui.adxRibbonButton1CaptionR2017;
											ribbonButton1.Size = ADXMSO.ADXRibbonXControlSize.Large;
                                            ribbonButton1.Id = "TabIxnenexData_GroupDedupe_MenuDuplicate_ButtonFindFuzzyMatches";
                                            ribbonButton1.ScreenTip = Localization.ui.adxRibbonButton1ScreenTip;
                                            ribbonButton1.SuperTip = Localization.ui.adxRibbonButton1SuperTipR2017;
											ribbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
											ribbonButton1.Ribbons = ADXMSO.ADXRibbons.msrExcelWorkbook;
											ribbonButton1.OnClick += new ADXMSO.ADXRibbonOnAction_EventHandler(this.onRibbonButton_Click);
											ribbonButton1.Glyph = AddinImages.find_fuzzy_matches_all_16_64;

											ribbonCreated1 = true;
										}
									}
								}
							}
                            break;
                        case "TabIxnenexTools_GroupSearch_Box1":
                            // Same nested search as the Box1 case, but in the find menu of the
                            // find-and-replace split button. If that menu is absent, no separator
                            // or button is added and ribbonCreated2 stays false.
                            for (int i = 0; i < box.Controls.Count; i++)
                            {
                                if (box.Controls[i] is ADXMSO.ADXRibbonSplitButton && (box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Id == "TabIxnenexTools_GroupSearch_ButtonFindAndReplace")
                                {
                                    for (int j = 0; j < (box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls.Count; j++)
                                    {
                                        if ((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] is ADXMSO.ADXRibbonMenu && ((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] as ADXMSO.ADXRibbonMenu).Id == "TabIxnenexTools_GroupSearch_MenuFind")
                                        {
                                            menuSeparator2 = new ADXMSO.ADXRibbonMenuSeparator(module.GetContainer());
                                            ((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] as ADXMSO.ADXRibbonMenu).Controls.Add(menuSeparator2);
                                            menuSeparator2.Id = "TabIxnenexTools_GroupSearch_SeparatorFindFuzzyMatches";
                                            menuSeparator2.Ribbons = ADXMSO.ADXRibbons.msrExcelWorkbook;

                                            ribbonButton2 = new ADXMSO.ADXRibbonButton(module.GetContainer());
                                            ((box.Controls[i] as ADXMSO.ADXRibbonSplitButton).Controls[j] as ADXMSO.ADXRibbonMenu).Controls.Add(ribbonButton2);
                                            ribbonButton2.Caption = Localization.ui.adxRibbonButton2CaptionR2017;
                                            ribbonButton2.Size = ADXMSO.ADXRibbonXControlSize.Large;
                                            ribbonButton2.Id = "TabIxnenexTools_GroupSearch_MenuFind_ButtonFindFuzzyMatches";
                                            // Uses button1's screen tip and super tip texts; only
                                            // the caption is specific to this button.
                                            ribbonButton2.ScreenTip = Localization.ui.adxRibbonButton1ScreenTip;
                                            ribbonButton2.SuperTip = Localization.ui.adxRibbonButton1SuperTip;
                                            ribbonButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
                                            ribbonButton2.Ribbons = ADXMSO.ADXRibbons.msrExcelWorkbook;
                                            ribbonButton2.OnClick += new ADXMSO.ADXRibbonOnAction_EventHandler(this.onRibbonButton_Click);
                                            ribbonButton2.Glyph = AddinImages.find_fuzzy_matches_all_16_64;

											ribbonCreated2 = true;
                                        }
                                    }
                                }
                            }
                            break;
                    }
				}
			}
		}
        public void Undo(String operationId)
		{
		}
	}
	#endregion //AddinManager
}
