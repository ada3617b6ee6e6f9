/*
 * Stand-in for Windows' advapi32.dll, the host's registry API, so that the library runs
 * under Mono on Linux. It holds only the functions that InvokeRegistry calls, with the
 * arguments it declares, and hands the work on to Mono's own registry
 * (Microsoft.Win32.Registry), so that what it writes is what the managed registry reads.
 * It is not linked against libmono: the mono executable provides the embedding API.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_FUNCTION 1
#define ERROR_INVALID_HANDLE 6
#define REG_DWORD 4

/* The name of a predefined hive, as Registry.SetValue takes it at the start of a key name */
static const char *HiveName( uintptr_t hKey )
{
    switch( hKey )
    {
    case 0x80000000: return "HKEY_CLASSES_ROOT";
    case 0x80000001: return "HKEY_CURRENT_USER";
    case 0x80000002: return "HKEY_LOCAL_MACHINE";
    case 0x80000003: return "HKEY_USERS";
    }
    return NULL;
}

int RegCreateKeyEx( uintptr_t hKey, const char *lpSubKey, int Reserved, const char *lpClass,
    int dwOptions, int samDesired, void *lpSecurityAttributes, char **phkResult, int *lpdwDisposition )
{
    const char *hive = HiveName( hKey );
    if( hive == NULL )
        return ERROR_INVALID_HANDLE;

    /* the handle is the key's full name, hive first */
    *phkResult = malloc( strlen( hive ) + strlen( lpSubKey ) + 2 );
    sprintf( *phkResult, "%s\\%s", hive, lpSubKey );
    return ERROR_SUCCESS;
}

int RegSetValueEx( char *hKey, const char *lpValueName, int Reserved, int dwType,
    const void *lpData, int cbData )
{
    MonoClass *registry = mono_class_from_name( mono_get_corlib(), "Microsoft.Win32", "Registry" );
    MonoMethod *setValue = mono_class_get_method_from_name( registry, "SetValue", 4 );
    MonoDomain *domain = mono_domain_get();
    MonoObject *exception = NULL;
    void *args[4];

    args[0] = mono_string_new( domain, hKey );
    args[1] = mono_string_new( domain, lpValueName );
    if( dwType == REG_DWORD )
        args[2] = mono_value_box( domain, mono_get_int32_class(), (void *)lpData );
    else
        args[2] = mono_string_new( domain, lpData );
    args[3] = &dwType;

    mono_runtime_invoke( setValue, NULL, args, &exception );
    return exception == NULL ? ERROR_SUCCESS : ERROR_INVALID_FUNCTION;
}

int RegCloseKey( char *hKey )
{
    free( hKey );
    return ERROR_SUCCESS;
}
