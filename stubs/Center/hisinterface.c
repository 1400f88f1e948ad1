/* Stand-in for the Shijiazhuang medical-insurance center's hisinterface.dll: a thin shim that hands each
   request to the stand-in center (HisCenter.Center) once it has attached itself; not the real interface. */
#include <string.h>

typedef int (*center_fn)(const char *input, char *output);

static center_fn center;

void hisinterface_attach(center_fn fn)
{
    center = fn;
}

int hisinterface(const char *input, char *output)
{
    if (!center)
    {
        if (output)
        {
            strcpy(output, "<HOSDATA><RESPONSEDATA><RETURNNUM>-1</RETURNNUM>"
                           "<ERRORMSG>医保中心未连接</ERRORMSG></RESPONSEDATA></HOSDATA>");
        }
        return -1;
    }
    return center(input, output);
}
