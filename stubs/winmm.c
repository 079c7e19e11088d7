/*
 * Stand-in for the MIDI functions of winmm.dll, built as libwinmm.so so that Mono
 * finds it for DllImport("winmm.dll"). It is no MIDI driver: one in device (0) and
 * one out device (0).
 * Out: each short message is appended as a line of hex bytes, status first
 * ("99 4B 64"), to the file named by WINMM_OUT (stderr when unset).
 * In: while the port is started, a thread reads lines of hex bytes as they are
 * appended to the file named by WINMM_IN and hands each to the callback as MIM_DATA.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MIM_DATA 0x3C3
#define IN_HANDLE 0x101
#define OUT_HANDLE 0x201

typedef void (*MidiInProc)(intptr_t hMidiIn, int wMsg, intptr_t dwInstance, int dwParam1, int dwParam2);

typedef struct
{
    uint16_t wMid;
    uint16_t wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint32_t dwSupport;
} MIDIINCAPS;

typedef struct
{
    uint16_t wMid;
    uint16_t wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint16_t wTechnology;
    uint16_t wVoices;
    uint16_t wNotes;
    uint16_t wChannelMask;
    uint32_t dwSupport;
} MIDIOUTCAPS;

static int bInOpen = 0;
static int bOutOpen = 0;
static MidiInProc inCallback = NULL;
static intptr_t inInstance = 0;
static pthread_t inThread;
static volatile int bInRunning = 0;
static long inOffset = 0;

int midiInGetNumDevs(void) { return 1; }

int midiOutGetNumDevs(void) { return 1; }

int midiInGetDevCapsA(int uDeviceID, MIDIINCAPS *caps, int cb)
{
    if (uDeviceID != 0)
        return MMSYSERR_BADDEVICEID;
    memset(caps, 0, cb);
    strcpy(caps->szPname, "Stand-in MIDI In");
    return MMSYSERR_NOERROR;
}

int midiOutGetDevCapsA(int uDeviceID, MIDIOUTCAPS *caps, int cb)
{
    if (uDeviceID != 0)
        return MMSYSERR_BADDEVICEID;
    memset(caps, 0, cb);
    strcpy(caps->szPname, "Stand-in MIDI Out");
    return MMSYSERR_NOERROR;
}

int midiInOpen(intptr_t *phMidiIn, int uDeviceID, MidiInProc callback, intptr_t instance, int flags)
{
    if (uDeviceID != 0)
        return MMSYSERR_BADDEVICEID;
    inCallback = callback;
    inInstance = instance;
    bInOpen = 1;
    *phMidiIn = IN_HANDLE;
    return MMSYSERR_NOERROR;
}

int midiOutOpen(intptr_t *phMidiOut, int uDeviceID, MidiInProc callback, intptr_t instance, int flags)
{
    if (uDeviceID != 0)
        return MMSYSERR_BADDEVICEID;
    bOutOpen = 1;
    *phMidiOut = OUT_HANDLE;
    return MMSYSERR_NOERROR;
}

// Reads the lines appended to WINMM_IN and delivers each, packed status first in the low byte.
static void *InThreadProc(void *arg)
{
    const char *path = getenv("WINMM_IN");
    char line[256];
    while (bInRunning)
    {
        FILE *fp = path ? fopen(path, "r") : NULL;
        if (fp)
        {
            fseek(fp, inOffset, SEEK_SET);
            while (fgets(line, sizeof(line), fp) && strchr(line, '\n'))
            {
                inOffset = ftell(fp);
                unsigned int b[3] = { 0, 0, 0 };
                int n = sscanf(line, "%x %x %x", &b[0], &b[1], &b[2]);
                if (n > 0 && bInRunning)
                    inCallback(IN_HANDLE, MIM_DATA, inInstance, (int)(b[0] | b[1] << 8 | b[2] << 16), 0);
            }
            fclose(fp);
        }
        usleep(5000);
    }
    return NULL;
}

int midiInStart(intptr_t hMidiIn)
{
    if (hMidiIn != IN_HANDLE || !bInOpen)
        return MMSYSERR_INVALHANDLE;
    if (bInRunning)
        return MMSYSERR_NOERROR;
    // Only lines appended from now on are delivered.
    struct stat st;
    const char *path = getenv("WINMM_IN");
    inOffset = (path && stat(path, &st) == 0) ? st.st_size : 0;
    bInRunning = 1;
    pthread_create(&inThread, NULL, InThreadProc, NULL);
    return MMSYSERR_NOERROR;
}

int midiInStop(intptr_t hMidiIn)
{
    if (hMidiIn != IN_HANDLE || !bInOpen)
        return MMSYSERR_INVALHANDLE;
    if (bInRunning)
    {
        bInRunning = 0;
        pthread_join(inThread, NULL);
    }
    return MMSYSERR_NOERROR;
}

int midiInClose(intptr_t hMidiIn)
{
    if (hMidiIn != IN_HANDLE || !bInOpen)
        return MMSYSERR_INVALHANDLE;
    midiInStop(hMidiIn);
    bInOpen = 0;
    return MMSYSERR_NOERROR;
}

int midiOutClose(intptr_t hMidiOut)
{
    if (hMidiOut != OUT_HANDLE || !bOutOpen)
        return MMSYSERR_INVALHANDLE;
    bOutOpen = 0;
    return MMSYSERR_NOERROR;
}

// Writes status, data1 and data2 as a line of hex bytes.
int midiOutShortMsg(intptr_t hMidiOut, int msg)
{
    if (hMidiOut != OUT_HANDLE || !bOutOpen)
        return MMSYSERR_INVALHANDLE;
    const char *path = getenv("WINMM_OUT");
    FILE *fp = path ? fopen(path, "a") : NULL;
    if (!fp)
        fp = stderr;
    fprintf(fp, "%02X %02X %02X\n", msg & 0xFF, (msg >> 8) & 0xFF, (msg >> 16) & 0xFF);
    if (fp != stderr)
        fclose(fp);
    return MMSYSERR_NOERROR;
}
