/* Stand-in for the window-look functions Theme.cs's Native class calls (dwmapi
 * DwmSetWindowAttribute, uxtheme SetWindowTheme, user32 caret calls, gdi32
 * AddFontMemResourceEx), for running under Mono on Linux; not Windows code. Mapped by <dllmap>
 * in the launcher's .exe.config. Each one succeeds and changes nothing: Mono's Windows Forms
 * draws the window and its caret itself. */
#include <stdint.h>

/* S_OK. */
int32_t DwmSetWindowAttribute(void *window, int32_t attribute, int32_t *value, int32_t size) { return 0; }

int32_t SetWindowTheme(void *window, const uint16_t *subApp, const uint16_t *idList) { return 0; }

int32_t CreateCaret(void *window, void *bitmap, int32_t width, int32_t height) { return 1; }

int32_t DestroyCaret(void) { return 1; }

int32_t SetCaretPos(int32_t x, int32_t y) { return 1; }

int32_t ShowCaret(void *window) { return 1; }

/* A non-zero handle and one font reported added; nothing is registered. */
void *AddFontMemResourceEx(void *font, uint32_t size, void *reserved, uint32_t *installed)
{
    *installed = 1;
    return (void *)1;
}
