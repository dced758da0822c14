/* Stand-in for the two kernel32 counters that HighResolutionTimer imports, for running its tests
   off Windows: a monotonic clock counted in nanoseconds. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *value)
{
	*value = 1000000000LL;
	return 1;
}

int QueryPerformanceCounter(int64_t *value)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*value = (int64_t)now.tv_sec * 1000000000LL + now.tv_nsec;
	return 1;
}
