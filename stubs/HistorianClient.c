/* Stand-in for the historian's native client library, which can't be had here; not the real host.
   It keeps one connection with its two callbacks, and lets a caller play the historian. */
#include <stdlib.h>
#include <uchar.h>

typedef struct { const char16_t *name; } hSignalDefinition;
typedef struct { const char16_t *text; } hLogMessage;
typedef void (*LogCallback)(int severity, void *source, hLogMessage *message);
typedef void (*TagChangeCallback)(int type, void *tagList, hSignalDefinition *signal, int eventType, void *context);
typedef struct { LogCallback logger; TagChangeCallback tagChange; } ihAPIProxy;

static ihAPIProxy *connection;

ihAPIProxy *CreateApiProxy(LogCallback logger, TagChangeCallback tagChange)
{
    connection = malloc(sizeof *connection);
    connection->logger = logger;
    connection->tagChange = tagChange;
    return connection;
}

void FreeApiProxy(ihAPIProxy *proxy)
{
    if (proxy == connection)
    {
        free(connection);
        connection = NULL;
    }
}

int ReportTagEvent(int eventType, const char16_t *name)
{
    hSignalDefinition signal = { name };
    if (!connection)
        return 0;
    connection->tagChange(0, NULL, &signal, eventType, NULL);
    return 1;
}

int SendLogMessage(int severity, const char16_t *text)
{
    hLogMessage message = { text };
    if (!connection)
        return 0;
    connection->logger(severity, NULL, &message);
    return 1;
}
