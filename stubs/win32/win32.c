/*
 * Stand-in for the Win32 user32 and comdlg32 APIs (user32.dll, comdlg32.dll) on Linux: the few
 * functions the scanner and the stand-in Unity engine call, acting on one pretend window on a
 * pretend 1920x1080 screen and printing what happens to stdout. Written for this project from the
 * callers' signatures; it is not Microsoft's code. Built, unchanged, into libuser32.so,
 * libUser32.so and libComdlg32.so (see win32.targets), so each library holds every function.
 *
 * Strings: Mono on Linux marshals CharSet.Auto/Ansi strings as UTF-8 char*, so all text here is
 * UTF-8 and the exported names are the plain ones (no A/W suffix).
 */
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { int left, top, right, bottom; } RECT;

/* Same field order as the scanner's OpenFileName class (Sequential); natural x86_64 alignment. */
typedef struct {
    int structSize;
    void *dlgOwner;
    void *instance;
    const char *filter;
    char *customFilter;
    int maxCustFilter;
    int filterIndex;
    char *file;
    int maxFile;
    char *fileTitle;
    int maxFileTitle;
    const char *initialDir;
    const char *title;
    int flags;
    short fileOffset;
    short fileExtension;
    const char *defExt;
    void *custData;
    void *hook;
    const char *templateName;
    void *reservedPtr;
    int reservedInt;
    int flagsEx;
} OPENFILENAME;

_Static_assert(offsetof(OPENFILENAME, file) == 48, "OPENFILENAME.file offset");
_Static_assert(offsetof(OPENFILENAME, maxFile) == 56, "OPENFILENAME.maxFile offset");
_Static_assert(offsetof(OPENFILENAME, flags) == 96, "OPENFILENAME.flags offset");
_Static_assert(sizeof(OPENFILENAME) == 152, "OPENFILENAME size");

#define THE_WINDOW ((void *)0x1000)

static int window_show = 1;                       /* 1 normal, 2 minimised, 3 maximised */
static unsigned int window_style = 0x14CF0000u;  /* an ordinary overlapped, visible window */
static RECT window_rect = { 320, 180, 320 + 1280, 180 + 720 };
static char *chosen_path = NULL;                  /* what the next file dialog answers */

EXPORT int GetSystemMetrics(int index)
{
    switch (index) {
    case 0: return 1920; /* SM_CXSCREEN */
    case 1: return 1080; /* SM_CYSCREEN */
    default: return 0;
    }
}

EXPORT void *GetForegroundWindow(void)
{
    return THE_WINDOW;
}

EXPORT void *GetActiveWindow(void)
{
    return THE_WINDOW;
}

EXPORT int ShowWindow(void *hwnd, int cmd)
{
    int was_visible = window_show != 0;
    const char *name;
    (void)hwnd;
    switch (cmd) {
    case 2: name = "minimised"; break;
    case 3: name = "maximised"; break;
    default: cmd = 1; name = "normal"; break;
    }
    window_show = cmd;
    printf("window: %s\n", name);
    fflush(stdout);
    return was_visible;
}

static unsigned int set_long(int index, unsigned int value)
{
    unsigned int previous;
    if (index != -16) return 0; /* GWL_STYLE is the only one kept */
    previous = window_style;
    window_style = value;
    printf("window: style 0x%08x\n", value);
    fflush(stdout);
    return previous;
}

EXPORT int SetWindowLong(void *hwnd, int index, unsigned int value)
{
    (void)hwnd;
    return (int)set_long(index, value);
}

EXPORT void *SetWindowLongPtr(void *hwnd, int index, int value)
{
    (void)hwnd;
    return (void *)(size_t)set_long(index, (unsigned int)value);
}

EXPORT int SetWindowPos(void *hwnd, int after, int x, int y, int cx, int cy, unsigned int flags)
{
    (void)hwnd; (void)after; (void)flags;
    window_rect.left = x;
    window_rect.top = y;
    window_rect.right = x + cx;
    window_rect.bottom = y + cy;
    printf("window: %dx%d at %d,%d\n", cx, cy, x, y);
    fflush(stdout);
    return 1;
}

EXPORT int GetWindowRect(void *hwnd, RECT *r)
{
    (void)hwnd;
    if (r == NULL) return 0;
    *r = window_rect;
    return 1;
}

EXPORT int MessageBox(void *h, const char *text, const char *title, int type)
{
    (void)h; (void)type;
    printf("message box: %s: %s\n", title ? title : "", text ? text : "");
    fflush(stdout);
    return 1; /* IDOK */
}

/* Not a Win32 API: the stand-in player hands over the path typed as "choose PATH" (NULL or "" clears). */
EXPORT void StubChooseFile(const char *path)
{
    free(chosen_path);
    chosen_path = (path != NULL && path[0] != '\0') ? strdup(path) : NULL;
}

static int answer_dialog(OPENFILENAME *ofn)
{
    size_t length;
    if (chosen_path == NULL || ofn == NULL || ofn->file == NULL || ofn->maxFile <= 0) {
        printf("open-file dialog: cancelled\n");
        fflush(stdout);
        return 0;
    }
    length = strlen(chosen_path);
    if (length >= (size_t)ofn->maxFile) {
        length = (size_t)ofn->maxFile - 1;
        while (length > 0 && ((unsigned char)chosen_path[length] & 0xC0) == 0x80) length--; /* whole UTF-8 characters only */
    }
    /* Mono marshals the managed buffer of NUL characters as a short C string, so the answer goes
       into a buffer of its own, which the marshaller reads back and frees. */
    ofn->file = calloc((size_t)ofn->maxFile, 1);
    memcpy(ofn->file, chosen_path, length);
    printf("open-file dialog: %s\n", chosen_path);
    fflush(stdout);
    free(chosen_path);
    chosen_path = NULL; /* each choice answers one dialog */
    return 1;
}

EXPORT int GetOpenFileName(OPENFILENAME *ofn)
{
    return answer_dialog(ofn);
}

EXPORT int GetSaveFileName(OPENFILENAME *ofn)
{
    return answer_dialog(ofn);
}
