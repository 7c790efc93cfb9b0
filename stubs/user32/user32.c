/* Stand-in for Windows' user32.dll (P/Invoke under Mono): the few calls the add-in makes.
   There is no window system behind it, so whatever would need one reports failure. */
#include <stdlib.h>
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;

static char **names;
static unsigned count;

/* Mono passes CharSet.Auto strings as UTF-8. One id from 0xC000 up per distinct name; 0 on failure. */
unsigned RegisterWindowMessage(const char *name)
{
    unsigned i;
    if (!name || !*name || count >= 0x4000)
        return 0;
    for (i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0)
            return 0xC000 + i;
    names = realloc(names, (count + 1) * sizeof *names);
    names[count] = strdup(name);
    return 0xC000 + count++;
}

void *GetForegroundWindow(void) { return NULL; }
void *GetActiveWindow(void) { return NULL; }

int GetWindowRect(void *hwnd, RECT *rect)
{
    memset(rect, 0, sizeof *rect);
    return 0;
}

int LockWindowUpdate(void *hwnd) { return 0; }
int IsWindowUnicode(void *hwnd) { return 0; }
int PostMessage(void *hwnd, int msg, void *wparam, void *lparam) { return 0; }
