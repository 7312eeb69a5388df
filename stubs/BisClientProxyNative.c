/*
 * Stand-in for the trace exports of the native client library BisClientProxyNative.dll, which
 * cannot be had here: InitDebugging, WriteDebug, WriteNormal, WriteWarning, WriteError,
 * WriteRemoteAMProcessing, WriteRemoteAMCallback and CloseDebugging. Strings arrive as UTF-16.
 * InitDebugging opens <name>.log, each write appends one line (UTF-8) with its level or its six
 * fields, and CloseDebugging closes the log. NativeClientStandIn.csproj builds it with gcc into
 * BisClientProxyNative.dll.so, the file the .NET runtime tries for "BisClientProxyNative.dll".
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))

static FILE *log_file = NULL;
static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;

/* Returns text as a new UTF-8 string (empty for NULL); the caller frees it. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text != NULL && text[length] != 0)
    {
        length++;
    }
    char *result = malloc(length * 3 + 1);
    char *out = result;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            *out++ = (char)c;
        }
        else if (c < 0x800)
        {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

/* Appends one line: the label, then each field behind " | ". Nothing while no log is open. */
static void write_line(const char *label, int count, const uint16_t *const *fields)
{
    pthread_mutex_lock(&log_lock);
    if (log_file != NULL)
    {
        fputs(label, log_file);
        for (int i = 0; i < count; i++)
        {
            char *field = to_utf8(fields[i]);
            fprintf(log_file, " | %s", field);
            free(field);
        }
        fputc('\n', log_file);
        fflush(log_file);
    }
    pthread_mutex_unlock(&log_lock);
}

EXPORT void InitDebugging(const uint16_t *name)
{
    char *path = to_utf8(name);
    char *file_name = malloc(strlen(path) + 5);
    sprintf(file_name, "%s.log", path);
    pthread_mutex_lock(&log_lock);
    if (log_file != NULL)
    {
        fclose(log_file);
    }
    log_file = fopen(file_name, "a");
    pthread_mutex_unlock(&log_lock);
    free(file_name);
    free(path);
}

EXPORT void CloseDebugging(void)
{
    pthread_mutex_lock(&log_lock);
    if (log_file != NULL)
    {
        fclose(log_file);
        log_file = NULL;
    }
    pthread_mutex_unlock(&log_lock);
}

EXPORT void WriteDebug(const uint16_t *line)
{
    write_line("DEBUG", 1, &line);
}

EXPORT void WriteNormal(const uint16_t *line)
{
    write_line("NORMAL", 1, &line);
}

EXPORT void WriteWarning(const uint16_t *line)
{
    write_line("WARNING", 1, &line);
}

EXPORT void WriteError(const uint16_t *line)
{
    write_line("ERROR", 1, &line);
}

EXPORT void WriteRemoteAMProcessing(const uint16_t *consumerBIS, const uint16_t *providerBIS, const uint16_t *moduleAbbr,
                                    const uint16_t *className, const uint16_t *method, const uint16_t *parameters)
{
    const uint16_t *fields[] = { consumerBIS, providerBIS, moduleAbbr, className, method, parameters };
    write_line("AM PROCESSING", 6, fields);
}

EXPORT void WriteRemoteAMCallback(const uint16_t *providerBIS, const uint16_t *consumerBIS, const uint16_t *moduleAbbr,
                                  const uint16_t *className, const uint16_t *method, const uint16_t *parameters)
{
    const uint16_t *fields[] = { providerBIS, consumerBIS, moduleAbbr, className, method, parameters };
    write_line("AM CALLBACK", 6, fields);
}
