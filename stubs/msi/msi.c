/* STAND-IN for the Windows Installer library msi.dll, which does not exist outside Windows.
 * This machine has no Windows Installer database, so no product and no component is registered:
 * the enumerations end at once (ERROR_NO_MORE_ITEMS) and a product or component lookup fails
 * (ERROR_UNKNOWN_PRODUCT). MMsiUtils then falls back to the uninstall registry keys. */
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_COMPONENT 1607

int MsiEnumProducts(int index, void *product) { return ERROR_NO_MORE_ITEMS; }
int MsiEnumComponents(int index, void *component) { return ERROR_NO_MORE_ITEMS; }
int MsiGetProductInfo(const void *product, const void *property, void *value, unsigned *len) { return ERROR_UNKNOWN_PRODUCT; }
int MsiGetProductCode(const void *component, void *product) { return ERROR_UNKNOWN_COMPONENT; }
int MsiGetComponentPath(const void *product, const void *component, void *path, unsigned *len) { return -1; /* INSTALLSTATE_UNKNOWN */ }
