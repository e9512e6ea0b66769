/*
 * Stand-in for shlwapi.dll's SHMessageBoxCheck (ordinal #185), for running ConfigTool under Mono
 * on Linux. The box is shown on the terminal: title, text and buttons are printed, and the answer
 * and whether to stop showing the box are read from standard input. Boxes that the user stopped
 * are listed by name, one per line, in ~/.shmessageboxcheck.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MB_OKCANCEL 0x00000001
#define MB_YESNO 0x00000004
#define IDOK 1
#define IDCANCEL 2
#define IDYES 6
#define IDNO 7

static void choices_path(char *path, size_t size)
{
    const char *home = getenv("HOME");
    snprintf(path, size, "%s/.shmessageboxcheck", home ? home : ".");
}

static int is_remembered(const char *regVal)
{
    char path[4096], line[1024];
    int found = 0;
    choices_path(path, sizeof(path));
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof(line), f)) {
        line[strcspn(line, "\r\n")] = 0;
        found = strcmp(line, regVal) == 0;
    }
    fclose(f);
    return found;
}

static void remember(const char *regVal)
{
    char path[4096];
    choices_path(path, sizeof(path));
    FILE *f = fopen(path, "a");
    if (f) {
        fprintf(f, "%s\n", regVal);
        fclose(f);
    }
}

/* First letter of the answer, lower case; 0 at end of input. */
static int read_answer(void)
{
    char line[256];
    if (!fgets(line, sizeof(line), stdin))
        return 0;
    char *p = line;
    while (isspace((unsigned char)*p))
        p++;
    return *p ? tolower((unsigned char)*p) : ' ';
}

int SHMessageBoxCheckA(void *hwnd, const char *text, const char *title, unsigned int type, int iDefault, const char *regVal) __asm__("\"#185\"");

int SHMessageBoxCheckA(void *hwnd, const char *text, const char *title, unsigned int type, int iDefault, const char *regVal)
{
    (void)hwnd;
    if (regVal && is_remembered(regVal))
        return iDefault;

    const char *buttons = (type & MB_YESNO) == MB_YESNO ? "[Y]es / [N]o"
        : (type & MB_OKCANCEL) ? "[O]K / [C]ancel" : "[O]K";
    /* Closing the box answers Cancel where there is one, else OK. */
    int closed = (type & (MB_YESNO | MB_OKCANCEL)) ? IDCANCEL : IDOK;
    int result = 0;

    printf("\n=== %s ===\n%s\n", title ? title : "", text ? text : "");
    while (!result) {
        printf("%s: ", buttons);
        fflush(stdout);
        int answer = read_answer();
        if (answer == 0)
            return closed;
        if ((type & MB_YESNO) == MB_YESNO)
            result = answer == 'y' ? IDYES : answer == 'n' ? IDNO : 0;
        else if (type & MB_OKCANCEL)
            result = answer == 'o' ? IDOK : answer == 'c' ? IDCANCEL : 0;
        else
            result = answer == 'o' ? IDOK : 0;
    }

    printf("Don't show this message again? [y/N]: ");
    fflush(stdout);
    if (read_answer() == 'y' && regVal)
        remember(regVal);
    return result;
}
