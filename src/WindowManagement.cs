using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ChromeHelper {
    /// <summary>
    /// Thin wrappers over user32 for finding top-level windows by exact title and bringing them to
    /// the front.
    /// </summary>
    static class WindowManagement {

        /** Inter-Process Communication with unmanaged Windows code. */
        private const string USER_32 = "USER32.DLL";

        /** Show and activate windows. */
        private enum SHOW_COMMAND: int { SW_SHOWNORMAL = 1 }

        /** Minimize and then restore windows. */
        private enum MINIMIZED_SHOW_COMMAND: int { SW_MINIMIZE = 6, SW_RESTORE = 9 }

        /** Windows handle that places a window at the top of the Z order. */
        static readonly IntPtr HWND_TOP = new IntPtr(0);

        /// <summary>
        /// Value returned by Array.IndexOf when no element matches.
        /// </summary>
        const int INDEX_NOT_FOUND = -1;

        /// <summary>
        /// SetWindowPos flags, combined with a bitwise OR.
        /// </summary>
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_SHOWWINDOW = 0x0040;

        /**
         * One report per top-level window.
         *
         * @param hWnd handle for the window being reported about.
         * @param lParam opaque client-provided data.
         */
        delegate bool EnumWindowsProc( IntPtr hWnd, IntPtr lParam);

        /**
         * Copy the window title into a string buffer.
         *
         * @param hWnd handle for the window whose title is desired.
         * @param strText buffer where to store the window title.
         * @param maxCount character capacity of the buffer.
         * @return length of the title.
         */
        [DllImport(USER_32, CharSet = CharSet.Unicode)]
        static extern Int32 GetWindowText(IntPtr hWnd, StringBuilder strText, Int32 maxCount);

        /**
         * Return the window title length in characters.
         *
         * hWnd must be a valid Windows window handle.
         *
         * @param hWnd handle for the window whose title length is desired.
         * @return the window title length in characters.
         */
        [DllImport(USER_32, CharSet = CharSet.Unicode)]
        static extern Int32 GetWindowTextLength(IntPtr hWnd);

        /**
         * Enumerate all top-level windows.
         *
         * Enumerates all top-level windows on the screen by passing the handle to
         * each window, in turn, to an application-defined callback function. Does not
         * enumerate child windows. Continues until the last top-level window is
         * enumerated or the callback function returns FALSE.
         *
         * @param enumProc application-defined callback function.
         * @param lParam application-defined value to be passed to the callback
         *               function.
         * @return whether all top-level windows are enumerated, see code comment.
         */
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error
        // information, call GetLastError.
        // If EnumWindowsProc returns zero, the return value is also zero. In
        // this case, the callback function should call SetLastError to obtain a
        // meaningful error code to be returned to the caller of EnumWindows.
        [DllImport(USER_32)]
        static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        /** Show or minimize a window. */
        [DllImport(USER_32)]
        static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        /** Return a handle for the window that is in front. */
        [DllImport(USER_32)]
        static extern IntPtr GetForegroundWindow();

        /**
         * Put a window on top of other application windows and give it the focus.
         *
         * Return whether successful. Windows restricts the foreground window to
         * only one program per screen. This function can conceivably fail when a
         * program in the background does not share the foreground and takes it.
         */
        [DllImport(USER_32)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /** Change the window's size, position, and Z ordering. */
        [DllImport(USER_32)]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /**
         * Put the window on top of the window Z-order.
         *
         * @param hWnd the window to put topmost.
         */
        public static void ActivateWindow(IntPtr hWnd) {
            // A zero handle is skipped so no Win32 call is made for a missing window.
            if (hWnd != IntPtr.Zero) {
                // Shows the window in its normal state first, which also undoes a minimized state
                // before the focus request.
                ShowWindow(hWnd, (int)SHOW_COMMAND.SW_SHOWNORMAL);
                SetForegroundWindow(hWnd);
                // Put again on top if prior SetForegroundWindow call failed.
                if (hWnd != GetForegroundWindow()) {
                    // Minimizing and then restoring makes the window visibly change state, which
                    // can let a later foreground request succeed where the first one was refused.
                    ShowWindow(hWnd, (int)MINIMIZED_SHOW_COMMAND.SW_MINIMIZE);
                    ShowWindow(hWnd, (int)MINIMIZED_SHOW_COMMAND.SW_RESTORE);
                    // Only the Z order is changed: the zero position and size are ignored because
                    // of the no-move and no-size flags.
                    SetWindowPos(hWnd, HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);
                    // Second focus attempt after the restore; its result is not checked, so the
                    // window can still stay behind.
                    SetForegroundWindow(hWnd);
                }
            }
        }

        /**
         * Return all windows with matching titles.
         *
         * @param titles the caption texts to match.
         */
        public static List<IntPtr> FindWindowsByTitles(string[] titles) {
            // Filled by the callback during enumeration, so its order follows the order in which
            // Windows reports top-level windows.
            List<IntPtr> windowHandles = new List<IntPtr>();
            EnumWindows(
                     delegate (IntPtr hWnd, IntPtr lParam) {
                       string windowTitle = GetWindowText(hWnd);
                       // Array.IndexOf compares with ordinal, case-sensitive string equality, so
                       // title case must match exactly.
                       if (Array.IndexOf(titles, windowTitle) != INDEX_NOT_FOUND) {
                         windowHandles.Add(hWnd);
                       }
                       // Always returning true makes the enumeration visit every top-level window
                       // rather than stopping at the first match.
                       return true;  // Continue to next window handle.
                     }, IntPtr.Zero);
            return windowHandles;
        }

        /**
         * Copy the window title into a string buffer.
         *
         * @param hWnd handle for the window whose title is desired.
         * @return the window title as a string.
         */
         public static String GetWindowText(IntPtr hWnd) {
           // Retrieve the number of UTF-16 characters in the window title.
           int windowTextLength = GetWindowTextLength(hWnd);

           // Create a buffer counting a terminating character.
           windowTextLength += 1;

           // A length of zero, which also covers a failed length query, leaves only the terminator
           // slot, so an empty string is returned without a second call.
           if (windowTextLength > 1)  {
             // Capacity is the title length plus one, leaving room for the terminating character
             // that GetWindowText writes.
             var window_title = new StringBuilder(windowTextLength);
             // The title can change between the two calls; the buffer size caps what is copied, so
             // a longer new title comes back cut short.
             GetWindowText(hWnd, window_title, window_title.Capacity);
             return window_title.ToString(); // Window title text.
           } else {
             return string.Empty;
           }
         }

    } // class WindowManagement
}
