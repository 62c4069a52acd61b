/* Stand-in for GetProductdll.dll, which reads the platform's PCI product ID. Here the ID is the
   number in the environment variable PRODUCT_ID (decimal, or hex with 0x); 0 when unset. */
#include <stdlib.h>

int GetProductID_PCI(void)
{
    const char *id = getenv("PRODUCT_ID");
    return id ? (int)strtol(id, NULL, 0) : 0;
}
