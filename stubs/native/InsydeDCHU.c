/* Stand-in for InsydeDCHU.dll, the firmware (DCHU) interface, with the calls the program makes.
   Firmware value N is the number in the environment variable DCHU_N (decimal, or hex with 0x).
   Page P of the app settings is the file DCHU_pageP.bin in the working folder.
   Each call returns 1 when it succeeds and 0 when it fails. */
#include <stdio.h>
#include <stdlib.h>

int GetDCHU_Data_Integer(int command, int *data)
{
    char name[32];
    const char *value;
    snprintf(name, sizeof name, "DCHU_%d", command);
    value = getenv(name);
    if (value == NULL)
        return 0;
    *data = (int)strtol(value, NULL, 0);
    return 1;
}

int WriteAppSettings(int page, int offset, int length, const unsigned char *buffer)
{
    char name[32];
    FILE *file;
    int written;
    snprintf(name, sizeof name, "DCHU_page%d.bin", page);
    file = fopen(name, "r+b");
    if (file == NULL)
        file = fopen(name, "w+b");
    if (file == NULL)
        return 0;
    written = fseek(file, offset, SEEK_SET) == 0
        && fwrite(buffer, 1, length, file) == (size_t)length;
    return fclose(file) == 0 && written;
}
