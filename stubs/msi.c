/*
 * Stand-in for Windows' msi.dll, the Windows Installer, so that the library runs under Mono
 * on Linux. It holds only the functions that the library and the DTF assembly call. The
 * installed products are the lines "ProductCode UpgradeCode" of the text file that the
 * environment variable MSI_PRODUCTS names; removing a product removes its line.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define INSTALLUILEVEL_DEFAULT 1
#define INSTALLSTATE_ABSENT 2

static unsigned int uiLevel = INSTALLUILEVEL_DEFAULT;

static FILE *OpenProducts( const char *mode )
{
    const char *path = getenv( "MSI_PRODUCTS" );
    return path != NULL ? fopen( path, mode ) : NULL;
}

unsigned int MsiEnumRelatedProducts( const char *lpUpgradeCode, int dwReserved, int iProductIndex,
    char *lpProductBuf )
{
    FILE *file = OpenProducts( "r" );
    char line[256], product[40], upgrade[40];
    unsigned int result = ERROR_NO_MORE_ITEMS;

    if( file == NULL )
        return ERROR_NO_MORE_ITEMS;

    while( fgets( line, sizeof line, file ) != NULL )
    {
        if( sscanf( line, "%39s %39s", product, upgrade ) == 2 &&
            strcasecmp( upgrade, lpUpgradeCode ) == 0 && iProductIndex-- == 0 )
        {
            strcpy( lpProductBuf, product );
            result = ERROR_SUCCESS;
            break;
        }
    }
    fclose( file );
    return result;
}

unsigned int MsiSetInternalUI( unsigned int dwUILevel, void *phWnd )
{
    unsigned int previous = uiLevel;
    uiLevel = dwUILevel;
    return previous;
}

unsigned int MsiConfigureProductEx( const uint16_t *szProduct, int iInstallLevel, int eInstallState,
    const uint16_t *szCommandLine )
{
    FILE *file = OpenProducts( "r" );
    char product[40] = "", line[256], code[40];
    char *kept = NULL;
    size_t keptSize = 0;
    FILE *rest;
    int found = 0;

    if( file == NULL )
        return ERROR_UNKNOWN_PRODUCT;

    for( int i = 0; i < 39 && szProduct[i] != 0; i++ )
        product[i] = (char)szProduct[i];

    rest = open_memstream( &kept, &keptSize );
    while( fgets( line, sizeof line, file ) != NULL )
    {
        if( sscanf( line, "%39s", code ) == 1 && strcasecmp( code, product ) == 0 )
            found = 1;
        else
            fputs( line, rest );
    }
    fclose( file );
    fclose( rest );

    if( found && eInstallState == INSTALLSTATE_ABSENT )
    {
        file = OpenProducts( "w" );
        fputs( kept, file );
        fclose( file );
    }
    free( kept );
    return found ? ERROR_SUCCESS : ERROR_UNKNOWN_PRODUCT;
}
