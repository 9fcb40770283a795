/* STAND-IN for telveroService64.dll, the native motion service library that is not part of this
 * repository. Its devices come from the file named by TELVERO_DEVICES, one "Name;Type" per line
 * (Type: 1 WASAPI, 2 DirectSound, 3 ALSA, 4 KC), read again at each call. It keeps the device
 * test that is running, and appends each action it takes ("reset NAME", "reset all", "test NAME",
 * "test stop", "location NAME TOTAL LOCATION VIBRATE", "location stop") to TELVERO_DEVICES.log.
 * Test results use the service's codes: 0 success, 4 session already in use, 5 device not found. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SUCCESS 0
#define SESSION_ALREADY_IN_USE 4
#define DEVICE_NOT_FOUND 5
#define MAX_DEVICES 64

static char names[MAX_DEVICES][256];
static int types[MAX_DEVICES];
static char running[256];
static int test_running;

static int load_devices(void)
{
    const char *path = getenv("TELVERO_DEVICES");
    FILE *file = path != NULL ? fopen(path, "r") : NULL;
    char line[300];
    int count = 0;

    if (file == NULL)
        return 0;
    while (count < MAX_DEVICES && fgets(line, sizeof(line), file) != NULL) {
        char *sep = strchr(line, ';');
        line[strcspn(line, "\r\n")] = '\0';
        if (sep == NULL || sep == line)
            continue;
        *sep = '\0';
        snprintf(names[count], sizeof(names[count]), "%.255s", line);
        types[count++] = atoi(sep + 1);
    }
    fclose(file);
    return count;
}

static void log_action(const char *format, const char *name, int a, int b, int c)
{
    const char *path = getenv("TELVERO_DEVICES");
    char log_path[4096];
    FILE *file;

    if (path == NULL)
        return;
    snprintf(log_path, sizeof(log_path), "%s.log", path);
    if ((file = fopen(log_path, "a")) != NULL) {
        fprintf(file, format, name, a, b, c);
        fputc('\n', file);
        fclose(file);
    }
}

/* A null name means the first device of the list. */
static int find_device(const char *name, int count)
{
    int i;
    for (i = 0; i < count; i++)
        if (name == NULL || strcmp(names[i], name) == 0)
            return i;
    return -1;
}

int GetAvailableDevices(char *names_out, int names_size, int *types_out, int types_size)
{
    int count = load_devices(), i, used = 0;

    if (names_size > 0)
        names_out[0] = '\0';
    for (i = 0; i < count && i < types_size; i++) {
        used += snprintf(names_out + used, used < names_size ? names_size - used : 0, i == 0 ? "%s" : "\n%s", names[i]);
        types_out[i] = types[i];
    }
    return i;
}

char ResetDevice(const char *name)
{
    int count = load_devices();

    if (name == NULL) {
        if (count == 0)
            return 0;
        log_action("reset all", "", 0, 0, 0);
        return 1;
    }
    if (find_device(name, count) < 0)
        return 0;
    log_action("reset %s", name, 0, 0, 0);
    return 1;
}

int StartDeviceTest(const char *name, char reset)
{
    int device = find_device(name, load_devices());

    if (test_running)
        return SESSION_ALREADY_IN_USE;
    if (device < 0)
        return DEVICE_NOT_FOUND;
    snprintf(running, sizeof(running), "%s", names[device]);
    test_running = 1;
    log_action("test %s", running, 0, 0, 0);
    return SUCCESS;
}

void StopDeviceTest(void)
{
    if (test_running)
        log_action("test stop", "", 0, 0, 0);
    test_running = 0;
}

int StartLocationTest(const char *name, int total, int location, int vibrate)
{
    int device = find_device(name, load_devices());

    if (test_running)
        return SESSION_ALREADY_IN_USE;
    if (device < 0)
        return DEVICE_NOT_FOUND;
    test_running = 1;
    log_action("location %s %d %d %d", names[device], total, location, vibrate != 0);
    return SUCCESS;
}

void StopLocationTest(void)
{
    if (test_running)
        log_action("location stop", "", 0, 0, 0);
    test_running = 0;
}
