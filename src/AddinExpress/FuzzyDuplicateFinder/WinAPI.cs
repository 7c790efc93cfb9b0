namespace AddinExpress.FuzzyDuplicateFinder {
    using System;
    using System.IO;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Text;

    /// <summary>
    /// P/Invoke declarations for user32, gdi32 and kernel32, plus helpers for thread hooks and
    /// registered window messages.
    /// </summary>
    internal class WinAPI {
        /// <summary>
        /// Sequential layout of four 32-bit ints matches the Win32 RECT; Right and Bottom are
        /// exclusive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal struct RECT {
            public int Left;                        // x position of upper-left corner
            public int Top;                         // y position of upper-left corner
            public int Right;                       // x position of lower-right corner
            public int Bottom;                      // y position of lower-right corner
        }
        //get dc of area
        [DllImport("user32.dll")]
        internal static extern System.IntPtr GetDC(System.IntPtr ptr);
        /// <summary>
        /// Pass a DeviceCap value cast to int. For example, LOGPIXELSX gives the logical DPI, which
        /// is 96 at 100% scaling.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern int GetDeviceCaps(
          System.IntPtr hdc, // handle to DC
        int DeviceCapIndex // index of capability
        );

        /// <summary>
        /// GDI capability indexes for GetDeviceCaps; the numbers must match the native constants
        /// exactly.
        /// </summary>
        public enum DeviceCap {
            /// <summary>
            /// Device driver version
            /// </summary>
            DRIVERVERSION = 0,
            /// <summary>
            /// Device classification
            /// </summary>
            TECHNOLOGY = 2,
            /// <summary>
            /// Horizontal size in millimeters
            /// </summary>
            HORZSIZE = 4,
            /// <summary>
            /// Vertical size in millimeters
            /// </summary>
            VERTSIZE = 6,
            /// <summary>
            /// Horizontal width in pixels
            /// </summary>
            HORZRES = 8,
            /// <summary>
            /// Vertical height in pixels
            /// </summary>
            VERTRES = 10,
            /// <summary>
            /// Number of bits per pixel
            /// </summary>
            BITSPIXEL = 12,
            /// <summary>
            /// Number of planes
            /// </summary>
            PLANES = 14,
            /// <summary>
            /// Number of brushes the device has
            /// </summary>
            NUMBRUSHES = 16,
            /// <summary>
            /// Number of pens the device has
            /// </summary>
            NUMPENS = 18,
            /// <summary>
            /// Number of markers the device has
            /// </summary>
            NUMMARKERS = 20,
            /// <summary>
            /// Number of fonts the device has
            /// </summary>
            NUMFONTS = 22,
            /// <summary>
            /// Number of colors the device supports
            /// </summary>
            NUMCOLORS = 24,
            /// <summary>
            /// Size required for device descriptor
            /// </summary>
            PDEVICESIZE = 26,
            /// <summary>
            /// Curve capabilities
            /// </summary>
            CURVECAPS = 28,
            /// <summary>
            /// Line capabilities
            /// </summary>
            LINECAPS = 30,
            /// <summary>
            /// Polygonal capabilities
            /// </summary>
            POLYGONALCAPS = 32,
            /// <summary>
            /// Text capabilities
            /// </summary>
            TEXTCAPS = 34,
            /// <summary>
            /// Clipping capabilities
            /// </summary>
            CLIPCAPS = 36,
            /// <summary>
            /// Bitblt capabilities
            /// </summary>
            RASTERCAPS = 38,
            /// <summary>
            /// Length of the X leg
            /// </summary>
            ASPECTX = 40,
            /// <summary>
            /// Length of the Y leg
            /// </summary>
            ASPECTY = 42,
            /// <summary>
            /// Length of the hypotenuse
            /// </summary>
            ASPECTXY = 44,
            /// <summary>
            /// Shading and Blending caps
            /// </summary>
            SHADEBLENDCAPS = 45,

            /// <summary>
            /// Logical pixels/inch in X
            /// </summary>
            LOGPIXELSX = 88,
            /// <summary>
            /// Logical pixels/inch in Y
            /// </summary>
            LOGPIXELSY = 90,

            /// <summary>
            /// Number of entries in physical palette
            /// </summary>
            SIZEPALETTE = 104,
            /// <summary>
            /// Number of reserved entries in palette
            /// </summary>
            NUMRESERVED = 106,
            /// <summary>
            /// Actual color resolution
            /// </summary>
            COLORRES = 108,

            // Printing related DeviceCaps. These replace the appropriate Escapes
            /// <summary>
            /// Physical Width in device units
            /// </summary>
            PHYSICALWIDTH = 110,
            /// <summary>
            /// Physical Height in device units
            /// </summary>
            PHYSICALHEIGHT = 111,
            /// <summary>
            /// Physical Printable Area x margin
            /// </summary>
            PHYSICALOFFSETX = 112,
            /// <summary>
            /// Physical Printable Area y margin
            /// </summary>
            PHYSICALOFFSETY = 113,
            /// <summary>
            /// Scaling factor x
            /// </summary>
            SCALINGFACTORX = 114,
            /// <summary>
            /// Scaling factor y
            /// </summary>
            SCALINGFACTORY = 115,

            /// <summary>
            /// Current vertical refresh rate of the display device (for displays only) in Hz
            /// </summary>
            VREFRESH = 116,
            /// <summary>
            /// Vertical height of entire desktop in pixels
            /// </summary>
            DESKTOPVERTRES = 117,
            /// <summary>
            /// Horizontal width of entire desktop in pixels
            /// </summary>
            DESKTOPHORZRES = 118,
            /// <summary>
            /// Preferred blt alignment
            /// </summary>
            BLTALIGNMENT = 119
        }

        /// <summary>
        /// Nonzero on success; the result is in screen coordinates. SetLastError lets
        /// Marshal.GetLastWin32Error report a failure.
        /// </summary>
        [DllImport("User32", SetLastError = true)]
        internal static extern int GetWindowRect(System.IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// A negative result (high bit set) means the key is down; the low bit is the toggle state.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern short GetKeyState(int nVirtKey);

        /// <summary>
        /// The same string gives the same id to every process in the session, in the range 0xC000
        /// to 0xFFFF; 0 means failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// No CharSet is given, so the default Ansi binding resolves this to SendMessageA.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam,IntPtr lParam);
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern bool PostMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        internal static extern bool IsWindowUnicode(IntPtr window);
        [DllImport("kernel32.dll")]
        internal static extern int GetUserDefaultLCID();
        
        /// <summary>
        /// Uses the wide entry for Unicode windows and the ANSI one otherwise; it blocks until the
        /// window procedure returns.
        /// </summary>
        internal static IntPtr SendMessageCheckUnicode(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam) {
            if (IsWindowUnicode(hWnd))
                return SendMessageW(hWnd, Msg, wParam, lParam);
            else
                return SendMessage(hWnd, Msg, wParam, lParam);
        }

        /// <summary>
        /// Returns at once, without waiting for the window to handle the message.
        /// </summary>
        internal static void PostMessageCheckUnicode(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam) {
            if (IsWindowUnicode(hWnd))
                PostMessageW(hWnd, Msg, wParam, lParam);
            else
                PostMessage(hWnd, Msg, wParam, lParam);
        }

        /// <summary>
        /// Only one window in the system can be locked at a time; pass IntPtr.Zero to unlock.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        internal static extern bool APILockWindowUpdate(IntPtr hWndLock);

        [DllImport("user32", SetLastError = true)]
        internal static extern IntPtr GetParent(IntPtr hwnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        internal static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")]
        internal static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        /// <summary>
        /// Returns the number of characters copied, or 0 on failure; nMaxCount includes the
        /// terminating null.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int GetClassName(IntPtr hwnd, [In, Out] StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        internal static extern IntPtr SetWindowsHookEx(HookType code, HookProc func, IntPtr hInstance, int threadID);
        [DllImport("user32.dll")]
        internal static extern int CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        internal static extern bool UnhookWindowsHookEx(IntPtr hhook);

        [DllImport("kernel32.dll")]
        internal static extern uint GetCurrentThreadId();

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Marshalled to a native function pointer. The delegate must stay referenced while the
        /// hook is installed, or the collector frees it under the hook.
        /// </summary>
        internal delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);
        internal enum HookType : int {
            WH_JOURNALRECORD = 0,
            WH_JOURNALPLAYBACK = 1,
            WH_KEYBOARD = 2,
            WH_GETMESSAGE = 3,
            WH_CALLWNDPROC = 4,
            WH_CBT = 5,
            WH_SYSMSGFILTER = 6,
            WH_MOUSE = 7,
            WH_HARDWARE = 8,
            WH_DEBUG = 9,
            WH_SHELL = 10,
            WH_FOREGROUNDIDLE = 11,
            WH_CALLWNDPROCRET = 12,
            WH_KEYBOARD_LL = 13,
            WH_MOUSE_LL = 14
        }

        /// <summary>
        /// Example: Rectangle(10, 20, 30, 40) becomes RECT {10, 20, 40, 60}.
        /// </summary>
        public static RECT GetRect(Rectangle fRect) {
            RECT Rect;
            Rect.Left = fRect.Left;
            Rect.Right = fRect.Right;
            Rect.Top = fRect.Top;
            Rect.Bottom = fRect.Bottom;
            return Rect;
        }

        /// <summary>
        /// Inverse of the above: width = Right - Left and height = Bottom - Top.
        /// </summary>
        public static Rectangle GetRect(RECT fRect) {
            Rectangle Rect = new Rectangle(fRect.Left, fRect.Top, fRect.Right - fRect.Left, fRect.Bottom - fRect.Top);
            return Rect;
        }

        /// <summary>
        /// The field order mirrors the native CWPSTRUCT; PtrToStructure depends on it.
        /// </summary>
        public struct CWPSTRUCT {
            public IntPtr lParam;
            public IntPtr wParam;
            public int message;
            public IntPtr hWnd;
        }

        internal delegate IntPtr MessageHandler(Message msg);
        /// <summary>
        /// Installs a thread hook in the constructor and keeps the delegate in a field for the
        /// object's lifetime. HookHandle stays zero if installation fails, and Dispose then does
        /// nothing.
        /// </summary>
        internal class CustomHook {
            protected HookProc CallbackDelegate;
            protected IntPtr HookHandle = IntPtr.Zero;

            internal CustomHook(HookType hookType) {
                CallbackDelegate = new HookProc(CallbackFunction);
                // A zero module handle is accepted because the hook is local to the calling
                // thread, and the callback runs on that thread.
                HookHandle = SetWindowsHookEx(hookType, CallbackDelegate, IntPtr.Zero, (int)GetCurrentThreadId());
            }

            internal CustomHook(HookType hookType, IntPtr HandleWindowOfThread) {
                uint pidThread;

                // The return value is the thread that created the window; the out value is its
                // process id and goes unused. With no module handle, only a thread of the current
                // process can be hooked.
                uint threadId = GetWindowThreadProcessId(HandleWindowOfThread, out pidThread);
                CallbackDelegate = new HookProc(CallbackFunction);
                HookHandle = SetWindowsHookEx(hookType, CallbackDelegate, IntPtr.Zero, (int)threadId);
            }

            /// <summary>
            /// There is no finalizer, so without this call the hook stays installed until the
            /// thread ends.
            /// </summary>
            internal virtual void Dispose() {
                if (HookHandle != IntPtr.Zero)
                    UnhookWindowsHookEx(HookHandle);
            }

            /// <summary>
            /// Always passes the call on, so other hooks on the thread still see the message.
            /// </summary>
            protected virtual int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
                return CallNextHookEx(HookHandle, code, wParam, lParam);
            }
        }

        internal class CallWndProcHook : CustomHook {
            private MessageHandler onMessage;

            internal CallWndProcHook()
                : base(HookType.WH_CALLWNDPROC) {
            }

            internal event MessageHandler OnMessage {
                add {
                    MessageHandler handler;
                    MessageHandler onMessageEvent = this.onMessage;
                    do {
                        handler = onMessageEvent;
                        MessageHandler updated = (MessageHandler)Delegate.Combine(handler, value);
                        onMessageEvent = System.Threading.Interlocked.CompareExchange<MessageHandler>(ref this.onMessage, updated, handler);
                    }
                    while (onMessageEvent != handler);
                }
                remove {
                    MessageHandler handler;
                    MessageHandler onMessageEvent = this.onMessage;
                    do {
                        handler = onMessageEvent;
                        MessageHandler updated = (MessageHandler)Delegate.Remove(handler, value);
                        onMessageEvent = System.Threading.Interlocked.CompareExchange<MessageHandler>( ref this.onMessage, updated, handler);
                    }
                    while (onMessageEvent != handler);
                }
            }

            /// <summary>
            /// Code 0 (HC_ACTION) means lParam points to a CWPSTRUCT; negative codes are only
            /// passed on. The handlers' results are ignored, because this hook cannot alter the
            /// message.
            /// </summary>
            protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
                if (code == 0) {
                    CWPSTRUCT s = (CWPSTRUCT)(Marshal.PtrToStructure(lParam, typeof(CWPSTRUCT)));
                    if (onMessage != null)
                        onMessage(Message.Create(s.hWnd, s.message, s.wParam, s.lParam));
                }
                return base.CallbackFunction(code, wParam, lParam);
            }
        }

        /// <summary>
        /// A registered window message. The implicit int conversion lets it be compared with
        /// Message.Msg.
        /// </summary>
        internal class CustomAPIMessage {
            int messageID;
            string messageName = string.Empty;
            public CustomAPIMessage(string MessageName) {
                messageName = MessageName;
                // Registered once per instance; the id is 0 if registration failed.
                messageID = (int)RegisterWindowMessage(messageName);
            }
            public override string ToString() {
                return messageName;
            }
            public static implicit operator Int32(CustomAPIMessage message) {
                return message.messageID;
            }

            public IntPtr SendMessage(IntPtr Handle, IntPtr wParam, IntPtr lParam) {
                return WinAPI.SendMessageCheckUnicode(Handle, messageID, wParam, lParam);
            }
            public void PostMessage(IntPtr Handle, IntPtr wParam, IntPtr lParam) {
                WinAPI.PostMessageCheckUnicode(Handle, messageID, wParam, lParam);
            }
        }

        /// <summary>
        /// Reports the bitness of the process, not of the operating system.
        /// </summary>
        internal static bool Is64bit() {
            return IntPtr.Size == 8;
        }

        internal static string GetWindowClassName(IntPtr handle) {
            // Class names are at most 256 characters including the null, so 255 fits; returns an
            // empty string on failure.
            StringBuilder nameBuilder = new StringBuilder(255);
            if (GetClassName(handle, nameBuilder, 255) > 0) {
                return nameBuilder.ToString();
            }
            return string.Empty;
        }
    }
}
