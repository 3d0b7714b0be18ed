/* Stand-in for the phone's HaRET, zharet and CLRCAD, copied under each of their names. It appends
 * one line to the file that EBL_LAUNCH_LOG names: its process id, then its own full path. Programs
 * started one after another reach the file in any order, but their ids follow the order in which
 * they started, so `sort -n` on the log shows it. */
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int main(void)
{
    const char *log = getenv("EBL_LAUNCH_LOG");
    char path[PATH_MAX];
    ssize_t length = readlink("/proc/self/exe", path, sizeof(path) - 1);
    FILE *file;

    if (log == NULL || *log == '\0' || length < 0)
        return 0;
    path[length] = '\0';
    file = fopen(log, "a");
    if (file == NULL)
        return 1;
    fprintf(file, "%d %s\n", (int)getpid(), path);
    fclose(file);
    return 0;
}
