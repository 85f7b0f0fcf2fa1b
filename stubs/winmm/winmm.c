/* Stands in for WinMM.dll's joystick calls (joyGetNumDevs, joyGetDevCaps, joyGetPosEx) on Linux:
   reports the joysticks of the Linux joystick API (/dev/input/jsN), with the Windows structs filled in.
   Also stands in for the wave-out device that NAudio's WaveOut (the songs) opens and closes: there is none. */

#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/ioctl.h>
#include <linux/joystick.h>

#define MAX_JOYS 16
#define JOYERR_PARMS 165
#define JOYERR_UNPLUGGED 167

typedef struct
{
    unsigned short wMid, wPid;
    char szPname[32];
    unsigned int wXmin, wXmax, wYmin, wYmax, wZmin, wZmax, wNumButtons, wPeriodMin, wPeriodMax;
    unsigned int wRmin, wRmax, wUmin, wUmax, wVmin, wVmax, wCaps, wMaxAxes, wNumAxes, wMaxButtons;
    char szRegKey[32];
    char szOEMVxD[260];
} JOYCAPSA;

typedef struct
{
    unsigned int dwSize, dwFlags, dwXpos, dwYpos, dwZpos, dwRpos, dwUpos, dwVpos;
    unsigned int dwButtons, dwButtonNumber, dwPOV, dwReserved1, dwReserved2;
} JOYINFOEX;

/* Windows axes X Y Z R U V, taken from Linux ABS_X ABS_Y ABS_Z ABS_RZ ABS_RX ABS_RY. */
static const int AbsOfAxis[6] = { ABS_X, ABS_Y, ABS_Z, ABS_RZ, ABS_RX, ABS_RY };

static struct
{
    int fd, open, axes, buttons;
    unsigned char axmap[ABS_CNT];
    short value[ABS_CNT]; /* by ABS code */
    unsigned int pressed;
    char name[32];
} Joys[MAX_JOYS];

static int Poll(int id)
{
    struct js_event e;
    char path[32];

    if (id < 0 || id >= MAX_JOYS) return JOYERR_PARMS;
    if (!Joys[id].open)
    {
        snprintf(path, sizeof path, "/dev/input/js%d", id);
        int fd = open(path, O_RDONLY | O_NONBLOCK);
        if (fd < 0) return JOYERR_UNPLUGGED;
        memset(&Joys[id], 0, sizeof Joys[id]);
        unsigned char axes = 0, buttons = 0;
        ioctl(fd, JSIOCGAXES, &axes);
        ioctl(fd, JSIOCGBUTTONS, &buttons);
        ioctl(fd, JSIOCGAXMAP, Joys[id].axmap);
        if (ioctl(fd, JSIOCGNAME(sizeof Joys[id].name), Joys[id].name) < 0) strcpy(Joys[id].name, "Joystick");
        Joys[id].name[sizeof Joys[id].name - 1] = 0;
        Joys[id].fd = fd;
        Joys[id].open = 1;
        Joys[id].axes = axes;
        Joys[id].buttons = buttons;
    }
    errno = 0;
    while (read(Joys[id].fd, &e, sizeof e) == sizeof e)
    {
        int type = e.type & ~JS_EVENT_INIT;
        if (type == JS_EVENT_AXIS && e.number < Joys[id].axes)
            Joys[id].value[Joys[id].axmap[e.number] % ABS_CNT] = e.value;
        else if (type == JS_EVENT_BUTTON && e.number < 32)
            Joys[id].pressed = e.value ? (Joys[id].pressed | (1u << e.number)) : (Joys[id].pressed & ~(1u << e.number));
    }
    if (errno != EAGAIN)
    {
        close(Joys[id].fd); /* unplugged */
        Joys[id].open = 0;
        return JOYERR_UNPLUGGED;
    }
    return 0;
}

static int HasAbs(int id, int abs)
{
    for (int i = 0; i < Joys[id].axes; i++) if (Joys[id].axmap[i] == abs) return 1;
    return 0;
}

int joyGetNumDevs(void)
{
    char path[32];
    int count = 0;
    for (int i = 0; i < MAX_JOYS; i++)
    {
        snprintf(path, sizeof path, "/dev/input/js%d", i);
        if (access(path, F_OK) == 0) count = i + 1; /* IDs run 0..count-1; gaps answer JOYERR_UNPLUGGED */
    }
    return count;
}

int joyGetDevCaps(int id, JOYCAPSA *caps, int size)
{
    if (caps == NULL || size < (int)sizeof *caps) return JOYERR_PARMS;
    int result = Poll(id);
    if (result) return result;
    memset(caps, 0, sizeof *caps);
    strcpy(caps->szPname, Joys[id].name);
    unsigned int *ranges[6][2] = { { &caps->wXmin, &caps->wXmax }, { &caps->wYmin, &caps->wYmax },
        { &caps->wZmin, &caps->wZmax }, { &caps->wRmin, &caps->wRmax }, { &caps->wUmin, &caps->wUmax },
        { &caps->wVmin, &caps->wVmax } };
    for (int a = 0; a < 6; a++)
    {
        *ranges[a][1] = 65535;
        if (!HasAbs(id, AbsOfAxis[a])) continue;
        caps->wNumAxes++;
        if (a >= 2) caps->wCaps |= 1u << (a - 2); /* JOYCAPS_HASZ, HASR, HASU, HASV */
    }
    if (HasAbs(id, ABS_HAT0X) && HasAbs(id, ABS_HAT0Y)) caps->wCaps |= 0x10 | 0x40; /* HASPOV, POVCTS */
    caps->wNumButtons = Joys[id].buttons < 32 ? Joys[id].buttons : 32;
    caps->wMaxButtons = 32;
    caps->wMaxAxes = 6;
    caps->wPeriodMin = 10;
    caps->wPeriodMax = 1000;
    return 0;
}

int joyGetPosEx(int id, JOYINFOEX *info)
{
    static const unsigned int Pov[3][3] = { { 31500, 0, 4500 }, { 27000, 65535, 9000 }, { 22500, 18000, 13500 } };
    if (info == NULL) return JOYERR_PARMS;
    int result = Poll(id);
    if (result) return result;
    unsigned int *pos = &info->dwXpos; /* X Y Z R U V follow one another */
    for (int a = 0; a < 6; a++)
        pos[a] = (unsigned int)(((long)Joys[id].value[AbsOfAxis[a]] + 32767) * 65535 / 65534);
    info->dwButtons = Joys[id].pressed;
    info->dwButtonNumber = __builtin_popcount(Joys[id].pressed);
    int hx = Joys[id].value[ABS_HAT0X], hy = Joys[id].value[ABS_HAT0Y];
    info->dwPOV = Pov[(hy > 0) - (hy < 0) + 1][(hx > 0) - (hx < 0) + 1];
    return 0;
}

/* Wave-out: no device, so opening fails the way Windows answers without a driver; closing has nothing to do. */
#define MMSYSERR_NODRIVER 6

unsigned int waveOutGetNumDevs(void)
{
    return 0;
}

unsigned int waveOutOpen(void **phwo, unsigned int uDeviceID, void *pwfx, void *dwCallback, void *dwInstance, unsigned int fdwOpen)
{
    if (phwo) *phwo = 0;
    return MMSYSERR_NODRIVER;
}

unsigned int waveOutClose(void *hwo)
{
    return 0;
}
