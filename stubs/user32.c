/*
 * Stand-in for Windows' user32 on Linux, over X11. It holds only the seven functions that
 * src/WindowManagement.cs calls through DllImport("USER32.DLL"); the build puts it beside the
 * program as libUSER32.DLL.so. A window handle is an X window id, the top-level windows are the
 * children of the root window, and the display is the one that DISPLAY names, opened once.
 * Each call waits until the X server has done its work; an X error makes that call fail.
 */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define SW_SHOWNORMAL 1
#define SW_MINIMIZE 6
#define SW_RESTORE 9

typedef int (*EnumWindowsProc)(void *hWnd, void *lParam);

static Display *display;
static int x_error;

static int on_x_error(Display *d, XErrorEvent *e) {
  (void)d;
  (void)e;
  x_error = 1;
  return 0;
}

/* The display, opened on the first call; NULL when there is none. Clears the error flag. */
static Display *begin(void) {
  if (display == NULL) {
    display = XOpenDisplay(NULL);
    XSetErrorHandler(on_x_error);
  }
  x_error = 0;
  return display;
}

/* Waits until the server has handled every request; returns whether none failed. */
static int end(void) {
  XSync(display, False);
  return !x_error;
}

/*
 * Writes at most max UTF-16 units of the window's title (WM_NAME) to out, when out is not NULL,
 * and returns the title's whole length in UTF-16 units: 0 for no title or a failed call.
 */
static int window_title(void *hWnd, uint16_t *out, int max) {
  XTextProperty property;
  char **list = NULL;
  int count = 0, length = 0;
  if (begin() == NULL) return 0;
  if (XGetWMName(display, (Window)(uintptr_t)hWnd, &property)) {
    if (Xutf8TextPropertyToTextList(display, &property, &list, &count) >= Success && count > 0) {
      const unsigned char *s = (const unsigned char *)list[0];
      while (*s) {
        uint32_t c = *s;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        for (s++; more > 0 && (*s & 0xC0) == 0x80; more--) c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000) {
          if (out && length < max) out[length] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
          length++;
          c = 0xDC00 + (c & 0x3FF);
        }
        if (out && length < max) out[length] = (uint16_t)c;
        length++;
      }
    }
    if (list) XFreeStringList(list);
    XFree(property.value);
  }
  return end() ? length : 0;
}

int EnumWindows(EnumWindowsProc proc, void *lParam) {
  Window root, parent, *children = NULL;
  unsigned int count, i;
  int all = 1;
  if (begin() == NULL) return 0;
  if (!XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count)) return 0;
  for (i = 0; i < count && all; i++) all = proc((void *)(uintptr_t)children[i], lParam) != 0;
  if (children) XFree(children);
  return all;
}

int GetWindowTextLength(void *hWnd) {
  return window_title(hWnd, NULL, 0);
}

int GetWindowText(void *hWnd, uint16_t *text, int maxCount) {
  int length;
  if (maxCount <= 0) return 0;
  length = window_title(hWnd, text, maxCount - 1);
  if (length > maxCount - 1) length = maxCount - 1;
  text[length] = 0;
  return length;
}

int ShowWindow(void *hWnd, int nCmdShow) {
  Window window = (Window)(uintptr_t)hWnd;
  XWindowAttributes attributes;
  if (begin() == NULL || !XGetWindowAttributes(display, window, &attributes)) return 0;
  if (nCmdShow == SW_MINIMIZE) {
    XUnmapWindow(display, window);
  } else if (nCmdShow == SW_SHOWNORMAL || nCmdShow == SW_RESTORE) {
    XMapRaised(display, window);
  }
  end();
  return attributes.map_state != IsUnmapped;
}

void *GetForegroundWindow(void) {
  Window focus = None;
  int revert;
  if (begin() == NULL) return NULL;
  XGetInputFocus(display, &focus, &revert);
  return (void *)(uintptr_t)focus;
}

int SetForegroundWindow(void *hWnd) {
  Window window = (Window)(uintptr_t)hWnd;
  if (begin() == NULL) return 0;
  XRaiseWindow(display, window);
  XSetInputFocus(display, window, RevertToParent, CurrentTime);
  return end();
}

int SetWindowPos(void *hWnd, void *hWndInsertAfter, int X, int Y, int cx, int cy, unsigned int uFlags) {
  (void)hWndInsertAfter;
  (void)X;
  (void)Y;
  (void)cx;
  (void)cy;
  (void)uFlags;
  if (begin() == NULL) return 0;
  XMapRaised(display, (Window)(uintptr_t)hWnd);
  return end();
}
