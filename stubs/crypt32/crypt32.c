/* Stand-in for the Windows crypt32.dll, whose certificate store this machine does not have.
 * It holds only the functions that LicenseManager.GetCertificates and GetData call.
 * The store root is $CRYPT32_STORE, else $HOME/.crypt32; the system store NAME is the folder
 * <root>/NAME, and a missing folder is an empty store. A certificate is a sub-folder holding
 * "subject" (its X.500 name on one line, e.g. CN=ObtaVio) and one file per property, named by
 * its decimal id (21), holding the property's bytes. A name encodes as the string's bytes. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t size; unsigned char *data; } NameBlob;
typedef struct { char *path; char **certs; int count; } Store;
typedef struct { Store *store; int index; } Context;

static int compare(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Reads a whole file, or returns NULL when it cannot be opened. */
static unsigned char *read_file(const char *path, long *size)
{
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    *size = ftell(file);
    rewind(file);
    unsigned char *data = malloc(*size + 1);
    *size = (long)fread(data, 1, *size, file);
    fclose(file);
    return data;
}

void *CertOpenStore(intptr_t provider, int encoding, void *ignored, int flags, const uint16_t *name)
{
    const char *root = getenv("CRYPT32_STORE");
    const char *home = getenv("HOME");
    size_t length = 0;
    while (name[length])
        length++;
    Store *store = calloc(1, sizeof(Store));
    store->path = malloc(strlen(root ? root : home) + length + 16);
    char *end = store->path + sprintf(store->path, root ? "%s/" : "%s/.crypt32/", root ? root : home);
    for (size_t i = 0; i <= length; i++)
        end[i] = (char)name[i]; /* store names are ASCII */

    DIR *dir = opendir(store->path);
    struct dirent *entry;
    while (dir && (entry = readdir(dir)))
    {
        if (entry->d_name[0] == '.')
            continue;
        store->certs = realloc(store->certs, (store->count + 1) * sizeof(char *));
        store->certs[store->count++] = strdup(entry->d_name);
    }
    if (dir)
        closedir(dir);
    if (store->count)
        qsort(store->certs, store->count, sizeof(char *), compare);
    return store;
}

int CertCloseStore(Store *store, int flags)
{
    for (int i = 0; i < store->count; i++)
        free(store->certs[i]);
    free(store->certs);
    free(store->path);
    free(store);
    return 1;
}

int CertStrToName(int encoding, const char *subject, int type, void *reserved,
                  unsigned char *encoded, intptr_t *size, char **error)
{
    intptr_t length = (intptr_t)strlen(subject);
    *error = NULL;
    if (encoded && *size < length)
        return 0;
    if (encoded)
        memcpy(encoded, subject, length);
    *size = length;
    return 1;
}

/* Returns the next certificate after previous whose subject equals the blob, and frees previous. */
Context *CertFindCertificateInStore(Store *store, int encoding, int flags, int type,
                                    const NameBlob *blob, Context *previous)
{
    int index = previous ? previous->index + 1 : 0;
    free(previous);
    for (; index < store->count; index++)
    {
        char path[4096];
        long size = 0;
        snprintf(path, sizeof path, "%s/%s/subject", store->path, store->certs[index]);
        unsigned char *subject = read_file(path, &size);
        while (size > 0 && (subject[size - 1] == '\n' || subject[size - 1] == '\r'))
            size--;
        int match = subject && size == blob->size && memcmp(subject, blob->data, size) == 0;
        free(subject);
        if (match)
        {
            Context *context = malloc(sizeof(Context));
            context->store = store;
            context->index = index;
            return context;
        }
    }
    return NULL;
}

int CertGetCertificateContextProperty(Context *context, int id, unsigned char *data, intptr_t *size)
{
    char path[4096];
    long length;
    snprintf(path, sizeof path, "%s/%s/%d", context->store->path, context->store->certs[context->index], id);
    unsigned char *bytes = read_file(path, &length);
    if (!bytes || (data && *size < length))
    {
        free(bytes);
        return 0;
    }
    if (data)
        memcpy(data, bytes, length);
    *size = length;
    free(bytes);
    return 1;
}
