/*
 * Stand-in for Windows' touch input calls of user32, for this machine (Mono on Linux), where neither
 * exists. A touch-input handle here is a block of TOUCHINPUT records that stubs/TouchScreen.cs allocates
 * with Marshal.AllocHGlobal (malloc under Mono). Built into libuser32.so for the tests and the example.
 */
#include <stdlib.h>
#include <string.h>

int GetTouchInputInfo(void *hTouchInput, int cInputs, void *pInputs, int cbSize)
{
    if (hTouchInput == NULL) return 0;
    memcpy(pInputs, hTouchInput, (size_t)cInputs * cbSize);
    return 1;
}

int CloseTouchInputHandle(void *hTouchInput)
{
    free(hTouchInput);
    return 1;
}
