/* The device's clock: a library that the console preloads into itself. It adds the offset in seconds
 * that the file named by DEVICE_CLOCK holds to the wall clock the app reads; the monotonic clocks that
 * timers use stay true. The file is read again only when it changes, and a read that fails keeps the
 * offset read before, so that no thread ever sees the clock jump back. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>

static _Atomic long offset, stamp = -1;

static long clock_offset(void)
{
    const char *path = getenv("DEVICE_CLOCK");
    struct stat st;
    if (path == NULL || stat(path, &st) != 0)
        return offset;
    long changed = st.st_mtim.tv_sec * 1000000000L + st.st_mtim.tv_nsec;
    if (changed != stamp)
    {
        FILE *f = fopen(path, "r");
        long seconds;
        if (f != NULL && fscanf(f, "%ld", &seconds) == 1)
        {
            offset = seconds;
            stamp = changed;
        }
        if (f != NULL)
            fclose(f);
    }
    return offset;
}

int clock_gettime(clockid_t id, struct timespec *ts)
{
    static int (*real)(clockid_t, struct timespec *);
    if (real == NULL)
        real = (int (*)(clockid_t, struct timespec *))dlsym(RTLD_NEXT, "clock_gettime");
    int result = real(id, ts);
    if (result == 0 && (id == CLOCK_REALTIME || id == CLOCK_REALTIME_COARSE))
        ts->tv_sec += clock_offset();
    return result;
}

int gettimeofday(struct timeval *tv, void *tz)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    tv->tv_sec = ts.tv_sec;
    tv->tv_usec = ts.tv_nsec / 1000;
    return 0;
}

time_t time(time_t *t)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    if (t != NULL)
        *t = ts.tv_sec;
    return ts.tv_sec;
}
