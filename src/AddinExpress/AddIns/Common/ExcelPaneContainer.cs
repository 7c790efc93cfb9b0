/*
 * Hosts Excel pane forms and lets one of them ask the others to refresh. UpdateForms sends the
 * custom update message to every contained form that has a handle, except the sender.
 */
using System;
using System.Collections.Generic;
using AddinExpress.AddIns.Windows;
using AddinExpress.Extensions;

namespace AddinExpress.AddIns.Common
{
    public class ExcelPaneContainer : ADXContainerControlXL
    {
        public const int WM_USER = 0x400;
        /// <summary>
        /// Evaluates to 0x488 (0x400 + 136), which lies in the WM_USER range for private window
        /// messages.
        /// </summary>
        public const int MSG_UPDATE_FORM = WM_USER + 136;

        public int ItemsCount
        {
            get
            {
                if (ContainerItems == null)
                    return 0;
                return ContainerItems.Count;
            }
        }

        public ExcelPaneContainer()
        {
        }

        public void UpdateForms(IntPtr senderHandle)
        {
            if (ContainerItems == null)
                return;
            // Handles are collected first, so no message is sent while ContainerItems is still
            // being enumerated.
            List<IntPtr> arr = new List<IntPtr>();
            foreach (ADXContainerItem item in ContainerItems)
            {
                if (item.FormHandle != IntPtr.Zero && item.FormHandle != senderHandle)
                    arr.Add(item.FormHandle);
            }
            foreach (IntPtr h in arr)
            {
                NativeMethods.SendMessage(h, MSG_UPDATE_FORM, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
