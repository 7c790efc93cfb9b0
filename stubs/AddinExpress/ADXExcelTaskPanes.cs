// Stand-in for Add-in Express, the framework that loads the add-in into Excel: Excel task panes, shown docked in
// the host program's DockHost or as their own window; not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace AddinExpress.XL
{
    public enum ADXExcelTaskPanePosition { Right }
    [Flags] public enum ADXExcelAllowedDropPositions { Left = 1, Right = 2 }
    public enum ADXRegionBorderStyle { None }
    public enum ADXExcelVisualStyle { mvsOffice2007 }

    public class ADXExcelTaskPanesManager : Component
    {
        private ADXAddinModule owner;

        public ADXExcelTaskPanesManager(IContainer container)
        {
            container?.Add(this);
        }

        // Where shown panes dock (set by the host); null: each pane is its own window.
        public static Control DockHost { get; set; }

        /// <summary>
        /// Only stored; the stub draws no Office visual style.
        /// </summary>
        public ADXExcelVisualStyle VisualStyle { get; set; }
        public ADXExcelTaskPanesCollection Items { get; } = new ADXExcelTaskPanesCollection();

        public void SetOwner(ADXAddinModule module)
        {
            owner = module;
        }

        private object ExcelHook { get; set; }

        private void DoAddinInitialize(object sender, EventArgs e)
        {
            ExcelHook = owner.NativeWindowHandle;
        }

        private void DeleteAllForms()
        {
            foreach (ADXExcelTaskPanesCollectionItem item in Items)
                item.DeleteForm();
        }
    }

    public class ADXExcelTaskPanesCollection : IEnumerable
    {
        private readonly List<ADXExcelTaskPanesCollectionItem> items = new List<ADXExcelTaskPanesCollectionItem>();

        public ADXExcelTaskPanesCollectionItem Add(ADXExcelTaskPanesCollectionItem item)
        {
            item.Collection = this;
            items.Add(item);
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ADXExcelTaskPanesCollectionItem : Component
    {
        private string taskPaneClassName;

        public ADXExcelTaskPanesCollectionItem(IContainer container)
        {
            container?.Add(this);
        }

        public string TaskPaneClassName { get { return taskPaneClassName; } }
        /// <summary>
        /// Of the pane settings, only CloseButton changes what the stub shows. The splitter,
        /// position, drop, drag, border, hidden-state and restore settings are stored and never
        /// read, whereas Add-in Express docks and lays out the pane by them.
        /// </summary>
        public int SplitterSize { get; set; }
        public bool RestoreFromMinimizedState { get; set; }
        public ADXExcelTaskPanePosition Position { get; set; }
        public bool IsHiddenStateAllowed { get; set; }
        public ADXExcelAllowedDropPositions AllowedDropPositions { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public ADXRegionBorderStyle RegionBorder { get; set; }
        public bool CloseButton { get; set; }
        public ADXExcelTaskPane TaskPaneInstance { get; private set; }
        public ADXExcelTaskPanesCollection Collection { get; internal set; }

        // Creates the form named by TaskPaneClassName (once) and shows it.
        public void ShowTaskPane()
        {
            if (TaskPaneInstance == null || TaskPaneInstance.IsDisposed)
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(taskPaneClassName)).First(t => t != null);
                ADXExcelTaskPane pane = (ADXExcelTaskPane)Activator.CreateInstance(type);
                Control host = ADXExcelTaskPanesManager.DockHost;
                if (host != null)
                {
                    // The frame Excel gives a docked pane: a caption strip with the pane's Text and, if set, a close button.
                    Panel frame = new Panel { Dock = DockStyle.Fill };
                    Label caption = new Label { Dock = DockStyle.Top, Height = 24, Text = pane.Text, TextAlign = ContentAlignment.MiddleLeft };
                    pane.TextChanged += (s, e) => caption.Text = pane.Text;
                    if (CloseButton)
                    {
                        Button close = new Button { Dock = DockStyle.Right, Width = 24, Text = "\u00D7", FlatStyle = FlatStyle.Flat };
                        close.FlatAppearance.BorderSize = 0;
                        close.Click += (s, e) => pane.Hide();
                        caption.Controls.Add(close);
                    }
                    pane.TopLevel = false;
                    pane.FormBorderStyle = FormBorderStyle.None;
                    pane.Dock = DockStyle.Fill;
                    frame.Controls.Add(pane);
                    frame.Controls.Add(caption);
                    host.Controls.Add(frame);
                }
                TaskPaneInstance = pane;
            }
            TaskPaneInstance.Show();
        }

        internal void DeleteForm()
        {
            if (TaskPaneInstance != null && !TaskPaneInstance.IsDisposed)
            {
                Control frame = TaskPaneInstance.Parent;
                TaskPaneInstance.Hide();
                TaskPaneInstance.Dispose();
                frame?.Dispose();
            }
            TaskPaneInstance = null;
        }
    }

    public class ADXExcelTaskPane : Form
    {
        // True while shown and not hidden.
        public bool Active { get; private set; }

        public new void Activate()
        {
            if (TopLevel)
                base.Activate();
            else
                Focus();
        }

        // A docked pane shows its frame and dock host with it, and hides the frame, and the host with the last pane.
        protected override void SetVisibleCore(bool value)
        {
            Control frame = TopLevel ? null : Parent;
            if (frame != null && value)
                frame.Visible = frame.Parent.Visible = true;
            base.SetVisibleCore(value);
            Active = value;
            if (frame != null && !value)
            {
                frame.Visible = false;
                frame.Parent.Visible = frame.Parent.Controls.Cast<Control>().SelectMany(f => f.Controls.OfType<ADXExcelTaskPane>()).Any(p => p.Active);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
