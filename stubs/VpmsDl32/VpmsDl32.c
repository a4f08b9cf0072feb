/*
 * Stand-in for the VpmsDl32 rules engine, which can't be had here. It is not the engine: it
 * computes nothing, it only answers with what a model file says, through the calls and return
 * codes that DllImport_NativeMethods and ModelHandler use. Built as libVpmsDl32.so, which Mono
 * loads for DllImport("VpmsDl32.dll").
 *
 * A model is a text file, one "name=value" a line; "#" starts a comment line. A name is any
 * attribute the caller asks for, "x.default", "x.status", "x.Check_own", "x.ValueText",
 * "f_Name" or "x[2]" too. The value says what compute answers:
 *   name=text     0 and the text (an empty text is a value too)
 *   name          -1, empty message, the name as referenced name (declared without a value)
 *   name=!text    1, the rule's message text, no referenced name
 *   name=?other   1, empty message, "other" as the missing input's name
 *   undeclared    -1 and a message
 * An undeclared "x.ValueText" answers 0 and the text of the item that "x.choice" lists for the
 * current value of "x", when there is one.
 * setvar stores a value for a declared name (1) and refuses an undeclared one (0).
 * "name.choice=k1:text1;k2:text2" lists the items of choice "name"; "name.available=0" makes
 * available answer 0 for the attribute "name" (1 when the model says nothing).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    char *name;
    char *value; /* NULL: declared without a value */
} Entry;

typedef struct
{
    Entry *entries;
    int count;
    char *choiceName; /* the choice being listed, and the next item's place in its list */
    int choiceNext;
} Session;

static Session **sessions;
static int sessionCount;

static char *copyOf(const char *text, size_t length)
{
    char *copy = malloc(length + 1);
    memcpy(copy, text, length);
    copy[length] = '\0';
    return copy;
}

/* Copies text into a buffer of size bytes, cut to fit. */
static void put(char *buffer, int size, const char *text)
{
    if (buffer != NULL && size > 0)
        snprintf(buffer, (size_t)size, "%s", text);
}

static Session *sessionOf(int handle)
{
    return handle > 0 && handle <= sessionCount ? sessions[handle - 1] : NULL;
}

static Entry *find(Session *session, const char *name)
{
    for (int i = 0; session != NULL && name != NULL && i < session->count; i++)
        if (strcmp(session->entries[i].name, name) == 0)
            return &session->entries[i];
    return NULL;
}

static Entry *findSuffixed(Session *session, const char *name, const char *suffix)
{
    char *key = malloc(strlen(name) + strlen(suffix) + 1);
    Entry *entry;
    strcpy(key, name);
    strcat(key, suffix);
    entry = find(session, key);
    free(key);
    return entry;
}

/* Copies the "key:text" item at the start of item; gives the next item, or NULL after the last. */
static const char *splitItem(const char *item, char **key, char **text)
{
    size_t length = strcspn(item, ";");
    const char *colon = memchr(item, ':', length);
    *key = copyOf(item, colon == NULL ? length : (size_t)(colon - item));
    *text = colon == NULL ? copyOf("", 0) : copyOf(colon + 1, length - (size_t)(colon + 1 - item));
    return item[length] == ';' ? item + length + 1 : NULL;
}

/* For "x.ValueText": a copy of the text that "x.choice" lists for the value of "x", or NULL. */
static char *valueText(Session *session, const char *name)
{
    static const char suffix[] = ".ValueText";
    size_t length = strlen(name);
    char *variable, *key, *text = NULL;
    Entry *value, *list;
    const char *item;
    if (length < sizeof suffix || strcmp(name + length - (sizeof suffix - 1), suffix) != 0)
        return NULL;
    variable = copyOf(name, length - (sizeof suffix - 1));
    value = find(session, variable);
    list = findSuffixed(session, variable, ".choice");
    free(variable);
    if (value == NULL || value->value == NULL || list == NULL || list->value == NULL)
        return NULL;
    for (item = list->value; item != NULL && *item != '\0' && text == NULL;)
    {
        item = splitItem(item, &key, &text);
        if (strcmp(key, value->value) != 0)
        {
            free(text);
            text = NULL;
        }
        free(key);
    }
    return text;
}

static void setValue(Entry *entry, const char *value)
{
    free(entry->value);
    entry->value = value == NULL ? NULL : copyOf(value, strlen(value));
}

int loadsession(const char *modelFileName)
{
    FILE *file = fopen(modelFileName, "r");
    char line[8192];
    Session *session;
    if (file == NULL)
        return 0;

    session = calloc(1, sizeof(Session));
    while (fgets(line, sizeof line, file) != NULL)
    {
        char *equals;
        Entry *entry;
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0' || line[0] == '#')
            continue;
        equals = strchr(line, '=');
        if (equals != NULL)
            *equals = '\0';
        entry = find(session, line);
        if (entry == NULL)
        {
            session->entries = realloc(session->entries, (session->count + 1) * sizeof(Entry));
            entry = &session->entries[session->count++];
            entry->name = copyOf(line, strlen(line));
            entry->value = NULL;
        }
        setValue(entry, equals == NULL ? NULL : equals + 1);
    }
    fclose(file);

    sessions = realloc(sessions, (sessionCount + 1) * sizeof(Session *));
    sessions[sessionCount++] = session;
    return sessionCount;
}

int setvar(int handle, const char *name, const char *value)
{
    Entry *entry = find(sessionOf(handle), name);
    if (entry == NULL)
        return 0;
    setValue(entry, value == NULL ? "" : value);
    return 1;
}

int compute(int handle, const char *name, char *result, int resultSize,
            char *message, int messageSize, char *refName, int refNameSize)
{
    Session *session = sessionOf(handle);
    Entry *entry = find(session, name);
    char *text;
    put(result, resultSize, "");
    put(message, messageSize, "");
    put(refName, refNameSize, "");
    if (entry == NULL && (text = valueText(session, name)) != NULL)
    {
        put(result, resultSize, text);
        free(text);
        return 0;
    }
    if (entry == NULL)
    {
        put(message, messageSize, "unknown attribute");
        return -1;
    }
    if (entry->value == NULL)
    {
        put(refName, refNameSize, name);
        return -1;
    }
    if (entry->value[0] == '!')
    {
        put(message, messageSize, entry->value + 1);
        return 1;
    }
    if (entry->value[0] == '?')
    {
        put(refName, refNameSize, entry->value + 1);
        return 1;
    }
    put(result, resultSize, entry->value);
    return 0;
}

int choice(int handle, const char *context, const char *name, char *key, int keySize,
           char *text, int textSize, char *refName, int refNameSize)
{
    Session *session = sessionOf(handle);
    Entry *list = session == NULL ? NULL : findSuffixed(session, name, ".choice");
    const char *item;
    (void)context;
    put(key, keySize, "");
    put(text, textSize, "");
    put(refName, refNameSize, "");
    if (list == NULL || list->value == NULL)
    {
        put(refName, refNameSize, name);
        return -1;
    }
    if (session->choiceName == NULL || strcmp(session->choiceName, name) != 0)
    {
        free(session->choiceName);
        session->choiceName = copyOf(name, strlen(name));
        session->choiceNext = 0;
    }

    item = list->value;
    for (int i = 0; i < session->choiceNext && item != NULL; i++)
    {
        item = strchr(item, ';');
        if (item != NULL)
            item++;
    }
    if (item == NULL || *item == '\0')
    {
        session->choiceNext = 0;
        return 0;
    }

    char *itemKey, *itemText;
    splitItem(item, &itemKey, &itemText);
    put(key, keySize, itemKey);
    put(text, textSize, itemText);
    free(itemKey);
    free(itemText);
    session->choiceNext++;
    return 1;
}

int available(int handle, const char *context, const char *name, char *message, int messageSize,
              char *refName, int refNameSize)
{
    Session *session = sessionOf(handle);
    Entry *flag;
    (void)context;
    put(message, messageSize, "");
    put(refName, refNameSize, "");
    if (find(session, name) == NULL)
    {
        put(message, messageSize, "unknown attribute");
        return -1;
    }
    flag = findSuffixed(session, name, ".available");
    return flag != NULL && flag->value != NULL && strcmp(flag->value, "0") == 0 ? 0 : 1;
}

int closesession(int handle)
{
    Session *session = sessionOf(handle);
    if (session == NULL)
        return 0;
    for (int i = 0; i < session->count; i++)
    {
        free(session->entries[i].name);
        free(session->entries[i].value);
    }
    free(session->entries);
    free(session->choiceName);
    free(session);
    sessions[handle - 1] = NULL;
    return 1;
}
