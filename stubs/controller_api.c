/* Stand-in for the arm controller's native library (the DllImport name in src/Program.cs), with only
   the calls that Main makes. Each call is sent as one line over TCP to the controller, which
   stubs/controller.py stands in for, and its one-line answer is read back. */
#include <arpa/inet.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define SIX "%.15g %.15g %.15g %.15g %.15g %.15g"
#define ALL(v) v[0], v[1], v[2], v[3], v[4], v[5]

static int sock = -1;

/* Sends one line made as printf makes it and gives the controller's answer, or NULL when there is
   no connection or no answer. */
static const char *ask(const char *format, ...)
{
    static char answer[256];
    char line[512];
    va_list args;
    va_start(args, format);
    int n = vsnprintf(line, sizeof line - 1, format, args);
    va_end(args);
    if (n < 0 || n >= (int)sizeof line - 1)
        return NULL;
    line[n++] = '\n';
    if (sock < 0 || send(sock, line, n, MSG_NOSIGNAL) != n)
        return NULL;
    size_t length = 0;
    char c;
    while (recv(sock, &c, 1, 0) == 1)
    {
        if (c == '\n')
        {
            answer[length] = 0;
            return answer;
        }
        if (length + 1 < sizeof answer)
            answer[length++] = c;
    }
    return NULL;
}

/* A bool call's result: 1 only when the answer is "1". */
static int yes(const char *answer)
{
    return answer && strcmp(answer, "1") == 0;
}

/* Copies a text answer, at most 255 bytes and its terminator, into the caller's buffer. */
static void text(const char *answer, char *result)
{
    if (answer)
        strcpy(result, answer);
}

int connectToServer(const char *ip)
{
    struct sockaddr_in address = { .sin_family = AF_INET, .sin_port = htons(10001) };
    if (sock >= 0)
        close(sock);
    sock = -1;
    if (inet_pton(AF_INET, ip, &address.sin_addr) != 1)
        return 0;
    sock = socket(AF_INET, SOCK_STREAM, 0);
    if (connect(sock, (struct sockaddr *)&address, sizeof address) == 0)
        return 1;
    close(sock);
    sock = -1;
    return 0;
}

int power_on(void) { return yes(ask("power_on")); }
int enable_robot(void) { return yes(ask("enable_robot")); }
int setSpeedRatio(double ratio) { return yes(ask("setSpeedRatio %.15g", ratio)); }
int setTcp(const double *tcp, int id, const char *name) { return yes(ask("setTcp %d " SIX " %s", id, ALL(tcp), name)); }
int selectTcp(int id) { return yes(ask("selectTcp %d", id)); }
int setCollisionLevel(int level) { return yes(ask("setCollisionLevel %d", level)); }
int jointMove(const double *joints, double speed) { return yes(ask("jointMove " SIX " %.15g", ALL(joints), speed)); }
int loadDataFile(const char *name) { return yes(ask("loadDataFile %s", name)); }
int playProgram(const char *name) { return yes(ask("playProgram %s", name)); }
void getProgramSts(char *result) { text(ask("getProgramSts"), result); }

void checkFileData(const char *name, const double *reference, char *result)
{
    text(ask("checkFileData %s " SIX, name, ALL(reference)), result);
}

int getInvJointPos(const double *pose, const double *reference, double *data)
{
    double joints[6];
    const char *answer = ask("getInvJointPos " SIX " " SIX, ALL(pose), ALL(reference));
    if (!answer || sscanf(answer, "1 %lf %lf %lf %lf %lf %lf", &joints[0], &joints[1], &joints[2],
                          &joints[3], &joints[4], &joints[5]) != 6)
        return 0;
    memcpy(data, joints, sizeof joints);
    return 1;
}
