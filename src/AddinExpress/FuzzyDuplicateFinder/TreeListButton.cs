/*
 * Draws and hit-tests a small image button in column index 2 of a FuzzyFinderTreeList, with its
 * size picked from the screen DPI. The owner passes its mouse events to the Do* methods. These
 * turn the point into coordinates relative to the cell and test it against bounds, which Paint
 * centers in the cell. They then update the pressed node (SelectedNode) and the hovered node
 * (HighlightNode), and each change repaints the affected cells. A left-button release inside the
 * button raises OnClick.
 */
namespace AddinExpress.FuzzyDuplicateFinder
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Painter;
    using DevExpress.XtraTreeList.Nodes;
    using AddinExpress.XL;
    using AddinExpress.MSO;
    using AddinExpress.AddIns.Common;

    internal class TreeListButton
    {
        /// <summary>
        /// Button size for the DPI bucket; X and Y become the centering offset inside the last
        /// painted cell, and the hit tests read it in cell-relative coordinates.
        /// </summary>
        private Rectangle bounds;
        private FuzzyFinderTreeList owner;
        private TreeListNode highlightNode ;
        private TreeListNode selectedNode;
        /// <summary>
        /// Source offset into TreeImages for the pressed/hovered look; the Y value is always height
        /// plus one, e.g. 18+1=19 at the smallest size, so that image sits just below the normal
        /// one.
        /// </summary>
        private int[] imageDelimiters;
        private EventHandler clickEvent;

        internal TreeListButton(FuzzyFinderTreeList AOwner)
        {
            this.owner = AOwner;
            // Anything below 120 DPI falls through to the smallest size.
            if (DPIUtils.DPI >= 192)
            {
                this.bounds = new Rectangle(0, 0, 46, 37);
                this.imageDelimiters = new int[2] { 0, 38 };
            }
            else if (DPIUtils.DPI >= 144)
            {
                this.bounds = new Rectangle(0, 0, 35, 28);
                this.imageDelimiters = new int[] { 0, 29 };
            }
            else if (DPIUtils.DPI >= 120)
            {
                this.bounds = new Rectangle(0, 0, 29, 23);
                this.imageDelimiters = new int[] { 0, 24 };
            }
            else
            {
                this.bounds = new Rectangle(0, 0, 23, 18);
                this.imageDelimiters = new int[] { 0, 19 };
            }
        }
         
        internal void Dispose()
        {
        }
           
        /// <summary>
        /// Lock-free add: CompareExchange retries until no other thread has replaced the delegate
        /// between the read and the write.
        /// </summary>
        internal event EventHandler OnClick
        {
            add
            {
                EventHandler handler;
                EventHandler onClickEvent = this.clickEvent;
                do
                {
                    handler = onClickEvent;
                    EventHandler updated = (EventHandler)Delegate.Combine(handler, value);
                    onClickEvent = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clickEvent, updated, handler);
                }
                while (onClickEvent != handler);
            }
            remove
            {
                EventHandler handler;
                EventHandler onClickEvent = this.clickEvent;
                do
                {
                    handler = onClickEvent;
                    EventHandler updated = (EventHandler)Delegate.Remove(handler, value);
                    onClickEvent = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clickEvent, updated, handler);
                }
                while (onClickEvent != handler);
            }
        }

        internal TreeListNode SelectedNode 
        {
            get
            {
                return selectedNode;
            }
            set
            {
                // Invalidates both the old and the new cell so both repaint; DoEvents lets that
                // repaint happen at once.
                if (this.selectedNode != value)
                {
                    if (this.selectedNode != null) owner.InvalidateCell(selectedNode, owner.Columns[2]);
                    this.selectedNode = value;
                    if (value != null) owner.InvalidateCell(value, owner.Columns[2]);
                    Application.DoEvents();
                }
            }
        }

        internal TreeListNode HighlightNode
        {
            get
            {
                return highlightNode;
            }
            set
            {
                // Same as SelectedNode, but without pumping messages, since hover changes often.
                if (this.highlightNode != value)
                {
                    if (this.highlightNode != null) owner.InvalidateCell(highlightNode, owner.Columns[2]);
                    this.highlightNode = value;
                    if (value != null) owner.InvalidateCell(value, owner.Columns[2]);
                }
            }
        }

        /// <summary>
        /// Pressed and hovered nodes both take the lower image; all others take the top one at 0,0.
        /// </summary>
        private Rectangle GetImageBounds(TreeListNode node)
        {
            if (node == selectedNode)
                return new Rectangle(imageDelimiters[0], imageDelimiters[1], this.bounds.Width, this.bounds.Height);
            if (node == highlightNode)
                return new Rectangle(imageDelimiters[0], imageDelimiters[1], this.bounds.Width, this.bounds.Height);
            return new Rectangle(0, 0, this.bounds.Width, this.bounds.Height);
        }
        
        /// <summary>
        /// Centers only along an axis where the cell is larger than the button; otherwise the
        /// earlier offset stays. Example at 96 DPI with a 100x20 cell: X=(100-23)/2=38,
        /// Y=(20-18)/2=1.
        /// </summary>
        private void UpdateBounds(Rectangle paintRect)
        {
            if (paintRect.Width > bounds.Width)
                bounds.X = (paintRect.Width - this.bounds.Width) / 2;
            if (paintRect.Height > bounds.Height)
                bounds.Y = (paintRect.Height - this.bounds.Height) / 2;
        }
        
        internal void Paint(TreeListNode node, Rectangle rect, Graphics dc)
        {
            this.UpdateBounds(rect);
            // Only the node that is both selected and the owner's nodeSelect gets a button; other
            // cells are left blank.
            if (node.Selected && node == owner.nodeSelect)
            {
                Rectangle imgBounds = GetImageBounds(node);
                Rectangle destBounds = imgBounds;
                // Source and destination are the same size, so the image slice is copied unscaled
                // into the center of the cell.
                destBounds.X = rect.X + (rect.Width - imgBounds.Width) / 2;
                destBounds.Y = rect.Y + (rect.Height - imgBounds.Height) / 2;
                dc.DrawImage(owner.TreeImages, destBounds, imgBounds, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Returns true while a button is held or the pointer is over a cell, and false elsewhere;
        /// hovering also focuses the owner.
        /// </summary>
        internal bool DoMouseMove(MouseEventArgs e)
        {
            Point pt = new Point(e.X, e.Y);
            if (e.Button != MouseButtons.None)
                return true;

            if (! owner.Focused)
            {
                owner.Focus();
            }

            TreeListHitTest hitInfo = owner.GetTreeListHitTest(pt);
            if (hitInfo != null && hitInfo.HitInfoType == HitInfoType.Cell)
            {
                Rectangle r = hitInfo.CellInfo.Bounds;
                // Makes the point relative to the cell so it can be compared with bounds.
                pt.Offset(-r.Left, -r.Top);
                
                // Inside the button on a selected row, only column 2 shows the tooltip and
                // highlight. Outside it, the pressed state, the tooltip and the highlight are all
                // cleared.
                if (bounds.Contains(pt) && hitInfo.Node.Selected)
                {
                    if (hitInfo.Column.AbsoluteIndex == 2)
                    {
                        owner.ToolTipActivate(true);
                        HighlightNode = hitInfo.Node;
                    }
                    else
                    {
                        HighlightNode = null ;
                    }
                }
                else
                {
                    SelectedNode = null;
                    owner.ToolTipActivate(false);
                    HighlightNode = null;
                }
                return true;
            }
            
            // Off any cell, only the pressed state is dropped; the highlight stays until the next
            // move over a cell or a mouse leave.
            SelectedNode = null;
            return false;
        }

        /// <summary>
        /// Any mouse button inside the button in column 2 marks that node as pressed; returns true
        /// only then.
        /// </summary>
        internal bool DoMouseDown(MouseEventArgs e)
        {
            bool result = false;
            Point pt = new Point(e.X, e.Y);

            TreeListHitTest hitInfo = owner.GetTreeListHitTest(pt);
            if (hitInfo != null && hitInfo.HitInfoType == HitInfoType.Cell && hitInfo.Column.AbsoluteIndex == 2)
            {
                Rectangle r = hitInfo.CellInfo.Bounds;
                pt.Offset(-r.Left, -r.Top);

                if (bounds.Contains(pt))
                {
                    SelectedNode = hitInfo.Node;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Fires OnClick only for a left-button release inside the button, whether or not the press
        /// began there.
        /// </summary>
        internal bool DoMouseUp(MouseEventArgs e, TreeListNode node)
        {
            bool result = false;
            Point pt = new Point(e.X, e.Y);

            TreeListHitTest hitInfo = owner.GetTreeListHitTest(pt);
            if (e.Button == MouseButtons.Left && hitInfo != null && hitInfo.HitInfoType == HitInfoType.Cell && hitInfo.Column.AbsoluteIndex == 2)
            {
                Rectangle r = hitInfo.CellInfo.Bounds;
                pt.Offset(-r.Left, -r.Top);

                if (bounds.Contains(pt))
                {
                    if (this.clickEvent != null)
                    {
                        if (node != null)
                        {
                            // Handlers get the node as sender and null event args; a passed-in
                            // node takes priority over the hit-tested one.
                            this.clickEvent(node, null);
                        }
                        else
                        {
                            this.clickEvent(hitInfo.Node, null);
                        }
                    }
                    result = true;
                }
            }

            // Always clears the pressed state, even when the release misses the button.
            SelectedNode = null;            
            return result;
        }

        /// <summary>
        /// Resets the owner's selection to just the focused node, clears both button states and
        /// always reports the event as handled.
        /// </summary>
        internal bool DoMouseLeave(EventArgs e)
        {
            bool result = false;

            this.owner.Selection.Clear();
            if (owner.FocusedNode != null) owner.Selection.Add(owner.FocusedNode);

            SelectedNode = null;
            HighlightNode = null;
            result = true;
            return result;
        }
    }
}
