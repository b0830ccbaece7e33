/*
 * Stand-in for the native licence activation library that ActivateManager loads
 * (Activate and Verify). The real library cannot be had here, and no key is made:
 * every call refuses, answering a key state whose fields are all 0 and whose
 * "valid" flag is false.
 */
#include <string.h>

typedef struct {
    int activiate, license, quota, duration, timelimitation, versiolimitation;
    int version1, version2, version3, year, month, day;
    int valid;
    int reserved1, reserved2, reserved3;
} KeyState;

static KeyState refused;

KeyState *Activate(const char *registerKey, char id1, char id2)
{
    memset(&refused, 0, sizeof refused);
    return &refused;
}

KeyState *Verify(const char *registerKey, char id1, char id2)
{
    memset(&refused, 0, sizeof refused);
    return &refused;
}
