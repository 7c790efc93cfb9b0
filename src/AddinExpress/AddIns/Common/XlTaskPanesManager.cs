/*
 * Keeps one shared manager for the add-in's Excel task panes and uses it to find, create and show
 * panes. The pane manager is built lazily from the current add-in module on the first FormsManager
 * read, reached through Initialize or GetItem, and Dispose tears it down. GetItem finds a pane
 * entry by form type and adds and initialises one if none exists. ShowTaskPane displays an entry's
 * pane and can hide its siblings first. Failures during lookup and disposal are swallowed and come
 * back as null or are ignored.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using AddinExpress.XL;
namespace AddinExpress.AddIns.Common
{
    [ComVisible(false)]
    public class XlTaskPanesManager
    {
        #region Fields (2) 
        /// <summary>
        /// Shared singleton set by Initialize or GetInstance; Dispose releases its pane manager but
        /// leaves this reference in place.
        /// </summary>
        protected static XlTaskPanesManager instance;
        private AddinExpress.MSO.ADXAddinModule module;
        #endregion Fields 

        #region Properties (2) 

        /// <summary>
        /// A null CurrentInstance is not cached, so each read retries until a module exists.
        /// </summary>
        private AddinExpress.MSO.ADXAddinModule Module
        {
            get
            {
                if (module == null)
                {
                    module = AddinExpress.MSO.ADXAddinModule.CurrentInstance;
                }
                return module;
            }
        }
        /// <summary>
        /// Builds the pane manager on first read; it stays null while no add-in module is
        /// available.
        /// </summary>
        internal ADXExcelTaskPanesManager FormsManager
        {
            get
            {
                initFormsManager();
                return this.formsManager;
            }
        }

        #endregion Properties 

        #region Methods (10) 

        private void initFormsManager()
        {
            if (Module == null)
            {
                return;
            }
            if (this.formsManager != null)
                return;
            // The early return above means repeated FormsManager reads reuse this one manager
            // instead of building another.
            this.formsManager = new ADXExcelTaskPanesManager(Module.GetContainer());
            this.formsManager.SetOwner(Module);
            this.formsManager.VisualStyle = ADXExcelVisualStyle.mvsOffice2007;
            if (this.formsManager.GetProperty("ExcelHook") == null)
                this.formsManager.InvokeMethod("DoAddinInitialize", this, null);
        }

        /// <summary>
        /// Creates the singleton and its pane manager eagerly; later calls do nothing, even after
        /// Dispose.
        /// </summary>
        internal static void Initialize()
        {
            if (instance != null)
                return;
            instance = new XlTaskPanesManager();
            instance.initFormsManager();
        }


        private void disposeInternal()
        {
            if (this.formsManager != null)
            {
                try
                {
                    try
                    {
                        if (this.formsManager.Items != null)
                        {
                            // DeleteAllForms is non-public, hence the reflection call; any failure
                            // here is ignored so the manager is still disposed below.
                            this.formsManager.GetType().InvokeMember("DeleteAllForms",
                                BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null,
                                this.formsManager, new object[] { });
                        }
                    }
                    catch
                    {
                    }
                    this.formsManager.Dispose();
                    // Cleared so a later FormsManager read builds a fresh manager instead of
                    // reusing the disposed one.
                    this.formsManager = null;
                }
                catch (Exception)
                {
                }
            }
        }
        public static void Dispose()
        {
            if (instance != null)
            {
                instance.disposeInternal();
            }
        }



        /// <summary>
        /// Unlike Initialize, this leaves the pane manager to be built lazily on first use.
        /// </summary>
        internal static XlTaskPanesManager GetInstance()
        {
            if (instance == null)
                instance = new XlTaskPanesManager();
            return instance;
        }

        private ADXExcelTaskPanesManager formsManager;

        /// <summary>
        /// Hides each visible pane in the collection other than initItem and any entry in
        /// ignoreItems; a null ignoreItems hides all the others.
        /// </summary>
        private static void hideAllPanes(ADXExcelTaskPanesCollection collection, ADXExcelTaskPanesCollectionItem initItem, List<ADXExcelTaskPanesCollectionItem> ignoreItems)
        {
            if (collection == null)
                return;
            foreach (ADXExcelTaskPanesCollectionItem v in collection)
            {
                if (v.TaskPaneInstance != null && initItem != v && v.TaskPaneInstance.Visible)
                {
                    if (ignoreItems == null || (!ignoreItems.Contains(v)))
                        v.TaskPaneInstance.Hide();
                }
            }
        }

        internal static void ShowTaskPane(AddinExpress.XL.ADXExcelTaskPanesCollectionItem item, bool visibility)
        {
            ShowTaskPane(item, visibility, null);
        }
        internal static void ShowTaskPane(AddinExpress.XL.ADXExcelTaskPanesCollectionItem item, bool visibility, List<ADXExcelTaskPanesCollectionItem> ignoreItems)
        {
            if (item == null)
                return;
            // Siblings are hidden only when showing, so this pane and the ignored ones are the
            // only ones left visible.
            if (visibility)
                hideAllPanes(item.Collection, item, ignoreItems);
            ADXExcelTaskPane taskPane = item.TaskPaneInstance;
            if (taskPane != null)
            {
                if (!taskPane.Active)
                {
                    taskPane.Show();
                    taskPane.Activate();
                }
            }
            else if (visibility)
            {
                // With no pane instance yet, one is created only when showing; Activate runs only
                // if creation produced an instance.
                item.ShowTaskPane();
                if (item.TaskPaneInstance != null) item.TaskPaneInstance.Activate();
            }
        }
        /// <summary>
        /// Returns the first entry whose TaskPaneClassName equals formType.FullName. Otherwise it
        /// adds a new entry for that name and runs InitItem on it, so InitItem is never called for
        /// an existing entry. Any exception, such as a null formType or a missing pane manager,
        /// yields null.
        /// </summary>
        private ADXExcelTaskPanesCollectionItem getItemInternal(Type formType, Action<ADXExcelTaskPanesCollectionItem> InitItem)
        {
            try
            {
                ADXExcelTaskPanesCollectionItem item = null;
                foreach (ADXExcelTaskPanesCollectionItem it in FormsManager.Items)
                {
                    if (it.TaskPaneClassName == formType.FullName)
                    {
                        item = it;
                        break;
                    }
                }
                if (item == null)
                {
                    // The module field is already set here, because the FormsManager read above
                    // went through the Module property.
                    item = FormsManager.Items.Add(new ADXExcelTaskPanesCollectionItem(module.GetContainer()));
                    item.SetField("taskPaneClassName", formType.FullName);
                    if (InitItem != null)
                    {
                        InitItem(item);
                    }
                }
                return item;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Public entry point; it creates the singleton on demand and returns null on any failure.
        /// </summary>
        public static ADXExcelTaskPanesCollectionItem GetItem(Type formType, Action<ADXExcelTaskPanesCollectionItem> InitItem)
        {
            try
            {
                XlTaskPanesManager manager = GetInstance();
                return manager.getItemInternal(formType, InitItem);
            }
            catch (Exception)
            {
            }
            return null;
        }
        #endregion Methods 
    }
}
