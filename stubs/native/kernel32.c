/* Stand-in for kernel32.dll's GetConsoleWindow. Mono maps kernel32.dll to the runtime itself,
   so this library reaches the program through LD_PRELOAD. */
#include <stdint.h>

void *GetConsoleWindow(void)
{
    return (void *)(intptr_t)1; /* the one console window there is */
}
