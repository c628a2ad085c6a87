/* Stand-in for DataProtectionUtil.dll, the SDK that SSPUtility (028) uses to reach the data protection
 * service through the updater service. Linux build: libDataProtectionUtil.so, mapped by the dllmap in
 * SSPUtility.dll.config. The "service" is a state file: the updater's start request writes it, and
 * the service counts as running while it exists. File: $DATAPROTECTION_STATE, default
 * /tmp/dataprotection-service.state. */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

static const char *state_file(void)
{
    const char *path = getenv("DATAPROTECTION_STATE");
    return path && *path ? path : "/tmp/dataprotection-service.state";
}

int DataPSdkInit(const void *installPath)
{
    (void)installPath;
    return 1;
}

int DataPSdkIsDataProtectionRunning(void)
{
    return access(state_file(), F_OK) == 0;
}

int DataPSdkCommunicateToUpdaterService(void)
{
    FILE *file = fopen(state_file(), "w");
    if (!file)
        return 0;
    fputs("running\n", file);
    return fclose(file) == 0;
}
