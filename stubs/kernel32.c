/* Stand-in for Windows' kernel32.dll: the four profile (ini file) calls that Ini.cs declares, for Mono off
   Windows. Built as libkernel32.so by FTPUpload.csproj; App.config maps kernel32.dll onto it.
   It works on a real ini text file of [section] lines and key=value lines; names match without regard to case. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* One line of the file: kind 1 for [name], 2 for name=value, 0 for any other line */
struct line
{
    const char *start, *next;
    int kind;
    char name[1024], value[1024];
};

/* The whole file as one string, or NULL when it can't be read */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(n + 1);
    text[fread(text, 1, n, f)] = 0;
    fclose(f);
    return text;
}

/* Copies s without the spaces around it into dest */
static void copy_trimmed(char *dest, const char *s, size_t size)
{
    while (isspace((unsigned char)*s))
        s++;
    size_t n = strlen(s);
    while (n > 0 && isspace((unsigned char)s[n - 1]))
        n--;
    if (n >= size)
        n = size - 1;
    memmove(dest, s, n);
    dest[n] = 0;
}

/* Reads the line at l->next; 0 at the end of the text */
static int next_line(struct line *l)
{
    char buf[2048], *eq;
    if (!*l->next)
        return 0;
    l->start = l->next;
    const char *end = strchr(l->start, '\n');
    l->next = end ? end + 1 : l->start + strlen(l->start);
    size_t n = (end ? end : l->next) - l->start;
    if (n >= sizeof buf)
        n = sizeof buf - 1;
    memcpy(buf, l->start, n);
    buf[n] = 0;
    copy_trimmed(buf, buf, sizeof buf);
    l->kind = 0;
    if (buf[0] == '[' && strchr(buf, ']'))
    {
        *strchr(buf, ']') = 0;
        copy_trimmed(l->name, buf + 1, sizeof l->name);
        l->kind = 1;
    }
    else if ((eq = strchr(buf, '=')))
    {
        *eq = 0;
        copy_trimmed(l->name, buf, sizeof l->name);
        copy_trimmed(l->value, eq + 1, sizeof l->value);
        l->kind = 2;
    }
    return 1;
}

/* Finds the key in the section: *at gets its line (at->start NULL when there is none).
   Returns where a new key of the section goes, NULL when there is no such section */
static const char *find(const char *text, const char *section, const char *key, struct line *at)
{
    struct line l = { .next = text };
    const char *insert = NULL;
    int inside = 0;
    at->start = NULL;
    while (next_line(&l))
    {
        if (l.kind == 1)
            inside = !strcasecmp(l.name, section);
        if (!inside || !l.kind)
            continue;
        insert = l.next;
        if (l.kind == 2 && !strcasecmp(l.name, key))
        {
            *at = l;
            break;
        }
    }
    return insert;
}

/* The key's line in the file, in *at; 0 when the file, the section or the key is missing */
static int lookup(const char *file, const char *section, const char *key, struct line *at)
{
    char *text = read_file(file);
    at->start = NULL;
    if (text)
        find(text, section, key, at);
    free(text);
    return at->start != NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                            const char *file)
{
    struct line at;
    const char *value = lookup(file, section, key, &at) ? at.value : def ? def : "";
    int n = strlen(value);
    if (n > size - 1)
        n = size - 1;
    memcpy(ret, value, n);
    ret[n] = 0;
    return n;
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *file)
{
    struct line at;
    return lookup(file, section, key, &at) ? (int)strtol(at.value, NULL, 10) : def;
}

/* Replaces the key's line, or adds the key at the end of its section, or the section at the end of the file */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    struct line at;
    char *text = read_file(file);
    if (!text)
        text = calloc(1, 1);
    const char *insert = find(text, section, key, &at);
    FILE *f = fopen(file, "wb");
    if (!f)
    {
        free(text);
        return 0;
    }
    if (at.start)
        fprintf(f, "%.*s%s=%s\n%s", (int)(at.start - text), text, key, value, at.next);
    else if (insert)
        fprintf(f, "%.*s%s%s=%s\n%s", (int)(insert - text), text, insert[-1] == '\n' ? "" : "\n", key, value, insert);
    else
        fprintf(f, "%s%s[%s]\n%s=%s\n", text, *text && text[strlen(text) - 1] != '\n' ? "\n" : "", section, key, value);
    fclose(f);
    free(text);
    return 1;
}

/* Each section name followed by \0, then one more \0; returns the characters copied without that last \0 */
int GetPrivateProfileSectionNames(char *buffer, int size, const char *file)
{
    struct line l;
    int n = 0;
    char *text = read_file(file);
    buffer[0] = 0;
    if (!text)
        return 0;
    l.next = text;
    while (next_line(&l))
    {
        if (l.kind == 1 && n + (int)strlen(l.name) + 2 <= size)
        {
            strcpy(buffer + n, l.name);
            n += strlen(l.name) + 1;
        }
    }
    buffer[n] = 0;
    free(text);
    return n;
}
