/*
 * Stand-in for the Sartorius scale client library scal_cli.dll (Windows; DDE to srvcom.exe) that
 * the PMA7500 plug-in P/Invokes: Scale_open, Scale_command, Scale_close. It simulates one PMA scale
 * on one COM port inside the process. The Scale_sim_* exports let a test put a load on the pan,
 * choose the display unit, switch the scale off and read back the tare and target it was given.
 * Built with gcc by stubs/Stubs.csproj as libscal_cli.dll.so, which .NET's probing finds for
 * "scal_cli.dll" beside the assembly.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* One open session; its address is the handle, a 64-bit value as on a 64-bit host. */
typedef struct { int open; } session_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static session_t session;
static char port[16] = "COM3";
static char unit[4] = "g";
static double load_g, tare_g, target;
static int powered = 1;

EXPORT intptr_t Scale_open(const char *com_port, const char *modus)
{
    (void)modus;
    intptr_t result;
    if (com_port == NULL || strncmp(com_port, "COM", 3) != 0) return -4;   /* begins not 'COM' */
    if (atoi(com_port + 3) > 8) return -27;                                /* only COM1..COM8 */
    pthread_mutex_lock(&lock);
    if (strcmp(com_port, port) != 0 || !powered) result = -6;              /* scale not accessible */
    else if (session.open) result = -16;                                   /* already open */
    else { session.open = 1; result = (intptr_t)&session; }
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int Scale_close(intptr_t handle)
{
    int result = -9;
    pthread_mutex_lock(&lock);
    if (handle == (intptr_t)&session && session.open) { session.open = 0; result = 0; }
    pthread_mutex_unlock(&lock);
    return result;
}

/* Formats the reply to one command; returns a transport error code or 0. */
static int answer(const char *cmd, char *reply, size_t size)
{
    if (!powered) return -8;                                               /* read time out */
    double gross = load_g;
    if (strcmp(cmd, "SI;N") == 0) snprintf(reply, size, "N;70345612\r");
    else if (strcmp(cmd, "SI;V") == 0) snprintf(reply, size, "V;01-31-04\r");
    else if (strcmp(cmd, "W") == 0 && gross < 0) snprintf(reply, size, "ED;I;54\r");   /* underflow */
    else if (strcmp(cmd, "W") == 0 && strcmp(unit, "kg") == 0)
        snprintf(reply, size, "W;S;%10.4f kg;\r", (gross - tare_g) / 1000);
    else if (strcmp(cmd, "W") == 0) snprintf(reply, size, "W;S;%10.1f %s;\r", gross - tare_g, unit);
    else if (strcmp(cmd, "T;S") == 0 && gross < 0) snprintf(reply, size, "ED;F;54\r");
    else if (strcmp(cmd, "T;S") == 0) { tare_g = gross; snprintf(reply, size, "T;S\r"); }
    else if (strncmp(cmd, "TP;W;", 5) == 0) { target = atof(cmd + 5); snprintf(reply, size, "%s\r", cmd); }
    else snprintf(reply, size, "ED;F;0\r");
    return 0;
}

EXPORT int Scale_command(intptr_t handle, const char *outdata, int outcount, unsigned char *indata,
                         int maxdata, int *incount)
{
    char cmd[100] = {0}, reply[100] = {0};
    int result;
    usleep(10000);                                                         /* line time at 9600 baud */
    memcpy(cmd, outdata, outcount < 99 ? outcount : 99);
    pthread_mutex_lock(&lock);
    result = handle == (intptr_t)&session && session.open ? answer(cmd, reply, sizeof reply) : -9;
    pthread_mutex_unlock(&lock);
    if (result != 0) { *incount = result; return result; }
    int n = (int)strlen(reply);
    if (n > maxdata) n = maxdata;
    memcpy(indata, reply, n);
    *incount = n;
    return 0;
}

/* Simulation controls for tests and hand trials. */
EXPORT void Scale_sim_reset(const char *com_port)
{
    pthread_mutex_lock(&lock);
    snprintf(port, sizeof port, "%s", com_port);
    snprintf(unit, sizeof unit, "g");
    load_g = tare_g = target = 0;
    powered = 1;
    pthread_mutex_unlock(&lock);
}

EXPORT void Scale_sim_set_load(double grams) { pthread_mutex_lock(&lock); load_g = grams; pthread_mutex_unlock(&lock); }
EXPORT void Scale_sim_set_unit(const char *u) { pthread_mutex_lock(&lock); snprintf(unit, sizeof unit, "%s", u); pthread_mutex_unlock(&lock); }
EXPORT void Scale_sim_set_power(int on) { pthread_mutex_lock(&lock); powered = on; pthread_mutex_unlock(&lock); }
EXPORT double Scale_sim_tare(void) { return tare_g; }
EXPORT double Scale_sim_target(void) { return target; }
EXPORT int Scale_sim_open(void) { return session.open; }
