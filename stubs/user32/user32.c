/*
 * Stand-in for the two display-configuration calls of Windows' user32.dll that the add-in imports
 * (GetDisplayConfigBufferSizes and QueryDisplayConfig). It is built into libuser32.so, where Mono
 * looks when code imports user32.dll. The desktop is the X display: each Xinerama screen is one
 * active path, and two or more screens make an extended desktop. X is loaded at run time, so the
 * build needs no X headers.
 */
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_GEN_FAILURE 31
#define DISPLAYCONFIG_TOPOLOGY_INTERNAL 0x1
#define DISPLAYCONFIG_TOPOLOGY_EXTEND 0x4
#define SIZE_OF_DISPLAYCONFIG_PATH_INFO 72
#define SIZE_OF_DISPLAYCONFIG_MODE_INFO 64

/* Counts the X display's Xinerama screens: 1 when Xinerama is off, -1 when there is no display. */
static int count_screens(void)
{
    void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
    void *xinerama = dlopen("libXinerama.so.1", RTLD_LAZY);
    if (x11 == NULL || xinerama == NULL)
        return -1;
    void *(*open_display)(const char *) = (void *(*)(const char *))dlsym(x11, "XOpenDisplay");
    int (*close_display)(void *) = (int (*)(void *))dlsym(x11, "XCloseDisplay");
    int (*free_data)(void *) = (int (*)(void *))dlsym(x11, "XFree");
    int (*is_active)(void *) = (int (*)(void *))dlsym(xinerama, "XineramaIsActive");
    void *(*query_screens)(void *, int *) = (void *(*)(void *, int *))dlsym(xinerama, "XineramaQueryScreens");

    void *display = open_display(NULL);
    if (display == NULL)
        return -1;
    int screens = 1;
    if (is_active(display)) {
        void *info = query_screens(display, &screens);
        if (info != NULL)
            free_data(info);
    }
    close_display(display);
    return screens;
}

int32_t GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *numPathArrayElements, uint32_t *numModeInfoArrayElements)
{
    int screens = count_screens();
    if (screens < 0)
        return ERROR_GEN_FAILURE;
    /* One path a screen, and a source and a target mode for each path. */
    *numPathArrayElements = (uint32_t)screens;
    *numModeInfoArrayElements = 2 * (uint32_t)screens;
    return ERROR_SUCCESS;
}

int32_t QueryDisplayConfig(uint32_t flags, uint32_t *numPathArrayElements, void *pathArray,
                           uint32_t *numModeInfoArrayElements, void *modeInfoArray, int32_t *currentTopologyId)
{
    int screens = count_screens();
    if (screens < 0)
        return ERROR_GEN_FAILURE;
    /* No path or mode details are kept: the arrays come back zeroed. */
    memset(pathArray, 0, (size_t)*numPathArrayElements * SIZE_OF_DISPLAYCONFIG_PATH_INFO);
    memset(modeInfoArray, 0, (size_t)*numModeInfoArrayElements * SIZE_OF_DISPLAYCONFIG_MODE_INFO);
    *currentTopologyId = screens > 1 ? DISPLAYCONFIG_TOPOLOGY_EXTEND : DISPLAYCONFIG_TOPOLOGY_INTERNAL;
    return ERROR_SUCCESS;
}
