/* Stand-in for the phone's coredll: only SHGetSpecialFolderPath, which ConfigRW.GetFolderPath
 * calls. Folder 2 (Programs) and 7 (Startup) answer the phone's folders below EBL_DEVICE_ROOT;
 * any other folder fails. Built beside EBL.exe as libcoredll.so, where Mono looks for it. */
#include <stdio.h>
#include <stdlib.h>

#define MAX_PATH 260

int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
    const char *root = getenv("EBL_DEVICE_ROOT");
    const char *folder;

    if (nFolder == 2)
        folder = "\\Windows\\Start Menu\\Programs";
    else if (nFolder == 7)
        folder = "\\Windows\\StartUp";
    else
        return 0;
    snprintf(lpszPath, MAX_PATH, "%s%s", root ? root : "", folder);
    return 1;
}
