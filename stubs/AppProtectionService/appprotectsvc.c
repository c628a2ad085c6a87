/* Stand-in for the app protection service that SSPUtility's AppProtectionHelper (028) starts: a program
 * named AppProtectSvc that runs until it is terminated. It writes one line when it starts and one when
 * it is asked to stop (SIGTERM/SIGINT). */
#include <signal.h>
#include <stdio.h>
#include <unistd.h>

static volatile sig_atomic_t stop;

static void on_signal(int sig)
{
    (void)sig;
    stop = 1;
}

int main(void)
{
    signal(SIGTERM, on_signal);
    signal(SIGINT, on_signal);
    printf("AppProtectSvc %d running\n", (int)getpid());
    fflush(stdout);
    while (!stop)
        pause();
    printf("AppProtectSvc stopping\n");
    return 0;
}
