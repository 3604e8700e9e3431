using System;
using System.Collections.Generic;
using System.Threading;

namespace ChromeHelper {
  class Program {
    /** Window title of a blank page. */
    private const string DEFAULT_TITLE = "data:,";

    /** Title of page with HTML content. */
    private const string HTML_TITLE = "Shipshape - New Test";

    /** Suffix appended to page title. */
    private const string BROWSER_SUFFIX = " - Google Chrome";

    /** Title of windows to be activated. */
    private static readonly string[] WINDOW_TITLES = { DEFAULT_TITLE + BROWSER_SUFFIX,
          HTML_TITLE + BROWSER_SUFFIX };

    /** Retry creation or activation after this interval. */
    private const int RETRY_INTERVAL = 250;

    /** How many times to retry creation / activation at most. */
    private const int MAX_RETRIES = 40;

    /**
     * Repeatedly tries to activate Google Chrome windows once per retry to
     * ensure that any such windows are activated. Windows which initially exist
     * are not active if some other application has the foreground.
     *
     * Windows can also be created after this method is called, so windows are
     * repeatedly activated because this program does not otherwise know when the
     * browser is done starting up and windows are done being created. This
     * program gives up retrying after a specified delay.
     *
     * @param args command line arguments not used
     */
    static void Main(string[] args)
    {
      // Repeatedly try to activate Chrome after initial creation or activation.
      int count;
      // At most 40 passes of 250 ms each, so the loop gives up after about ten seconds (40 * 250 =
      // 10000 ms) even if no window ever appears.
      for (count = 0; count < MAX_RETRIES; count++)
      {
        // Pause before each retry.
        Thread.Sleep(RETRY_INTERVAL);

        // Titles must match exactly, including the browser suffix; a page title that differs by
        // one character is never found.
        List<IntPtr> windowHandles
            = WindowManagement.FindWindowsByTitles(WINDOW_TITLES);

        // Attempt to activate each window. Only Chrome windows are activated.
        foreach (IntPtr windowHandle in windowHandles)
        {
          // Every matching window is activated, so with several matches the last one handled ends
          // up in front.
          WindowManagement.ActivateWindow(windowHandle);
        }

        // An empty list means the browser may still be starting, so the loop keeps waiting instead
        // of stopping.
        bool foundWindow = windowHandles.Count > 0;
        if (foundWindow)
        {
          // Stops after the first pass that finds any window; windows created later are not
          // activated.
          break;
        }
      }
    }
  }
}
