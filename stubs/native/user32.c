/*
 * Stand-in for Windows' USER32.DLL: GetSystemMenu and EnableMenuItem, which WebBkAccess's
 * SelectExportForm and SelectUploadPlanForm call to grey out the close box while they work.
 * Mono loads it for DllImport("USER32.DLL") as libUSER32.DLL.so from the exe's folder.
 * The windows of Mono's WinForms have no system menu, so these answer as Windows does for a
 * window without one.
 */
#include <stddef.h>

/* No system menu: NULL. */
void *GetSystemMenu(void *hWnd, unsigned int bRevert)
{
    return NULL;
}

/* No menu holds the item: -1 ("the menu item does not exist"). */
unsigned int EnableMenuItem(void *hMenu, unsigned int uIDEnableItem, unsigned int uEnable)
{
    return (unsigned int)-1;
}
