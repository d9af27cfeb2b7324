/* Stand-in for Windows' kernel32 GetCurrentPackageFullName. The process runs from a package when
 * STORE_PACKAGE_FULL_NAME holds the package's full name. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

int GetCurrentPackageFullName(uint32_t *length, uint16_t *name) {
  const char *package = getenv("STORE_PACKAGE_FULL_NAME");
  if (package == NULL || *package == 0) return 15700; /* APPMODEL_ERROR_NO_PACKAGE */
  uint32_t needed = strlen(package) + 1;
  if (name == NULL || *length < needed) { *length = needed; return 122; } /* ERROR_INSUFFICIENT_BUFFER */
  for (uint32_t i = 0; i < needed; i++) name[i] = (unsigned char)package[i];
  *length = needed;
  return 0;
}
