/* STAND-IN for the native GlobalSettings library (GlobalSettings.dll), which is not part of this
 * repository. SaveSettings appends the JSON it is given, as one line, to the file named by
 * GLOBAL_SETTINGS_FILE (default /tmp/GlobalSettings.json): the last line holds the settings in
 * force. It returns 0 on success and -1 when the file cannot be written.
 * Mono finds it as libGlobalSettings.so through LD_LIBRARY_PATH. */
#include <stdio.h>
#include <stdlib.h>

int SaveSettings(const char *json)
{
    const char *path = getenv("GLOBAL_SETTINGS_FILE");
    FILE *file = fopen(path != NULL && *path != '\0' ? path : "/tmp/GlobalSettings.json", "a");

    if (file == NULL)
        return -1;
    fprintf(file, "%s\n", json);
    return fclose(file) == 0 ? 0 : -1;
}
