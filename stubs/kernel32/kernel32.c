/* Stand-in for the Windows profile-string API (kernel32's WritePrivateProfileString and
 * GetPrivateProfileString) so that IniFile runs under Mono on Linux. Mono calls the W name with
 * UTF-16 strings (CharSet.Unicode) and the plain name with UTF-8 strings (CharSet.Auto).
 * Sections and keys match ignoring case; '\' in a file path is a path separator. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *utf16_to_utf8(const uint16_t *w)
{
    size_t n = 0;
    while (w[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

static char *unix_path(const char *path)
{
    char *p = strdup(path);
    for (char *c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

/* The whole file, NUL-terminated; an empty text when it does not exist. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n = 0;
    char *text;
    if (f && fseek(f, 0, SEEK_END) == 0) n = ftell(f);
    text = malloc(n + 1);
    if (f) {
        rewind(f);
        n = fread(text, 1, n, f);
        fclose(f);
    }
    text[n] = 0;
    return text;
}

/* Trims [*start, *end) of blanks. */
static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char)**start)) (*start)++;
    while (*end > *start && isspace((unsigned char)(*end)[-1])) (*end)--;
}

static int same(const char *start, const char *end, const char *name)
{
    return strlen(name) == (size_t)(end - start) && strncasecmp(start, name, end - start) == 0;
}

/* A section header: 1 and sets *in to whether it names section; else 0. */
static int header(const char *line, const char *end, const char *section, int *in)
{
    trim(&line, &end);
    if (line == end || *line != '[' || end[-1] != ']') return 0;
    line++, end--;
    trim(&line, &end);
    *in = same(line, end, section);
    return 1;
}

/* In a key line naming key, the start of its value; else NULL. */
static const char *value_of(const char *line, const char *end, const char *key)
{
    const char *eq = memchr(line, '=', end - line);
    if (!eq) return NULL;
    const char *ks = line, *ke = eq;
    trim(&ks, &ke);
    return same(ks, ke, key) ? eq + 1 : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *path)
{
    char *file = unix_path(path), *text = read_file(file);
    const char *found = def, *found_end = def + strlen(def);
    int in = 0;
    for (const char *line = text, *end; *line; line = *end ? end + 1 : end) {
        end = strchr(line, '\n');
        if (!end) end = line + strlen(line);
        const char *value;
        if (!header(line, end, section, &in) && in && (value = value_of(line, end, key))) {
            found = value, found_end = end;
            trim(&found, &found_end);
            break;
        }
    }
    int n = 0;
    if (size > 0) {
        n = found_end - found < size - 1 ? found_end - found : size - 1;
        memcpy(buffer, found, n);
        buffer[n] = 0;
    }
    free(text);
    free(file);
    return n;
}

int64_t WritePrivateProfileStringW(const uint16_t *section16, const uint16_t *key16,
                                   const uint16_t *value16, const uint16_t *path16)
{
    char *section = utf16_to_utf8(section16), *key = utf16_to_utf8(key16);
    char *value = utf16_to_utf8(value16), *path = utf16_to_utf8(path16);
    char *file = unix_path(path), *text = read_file(file);
    FILE *f = fopen(file, "wb");
    int in = 0, done = 0;
    if (f) {
        for (const char *line = text, *end; *line; line = *end ? end + 1 : end) {
            end = strchr(line, '\n');
            if (!end) end = line + strlen(line);
            int was_in = in;
            if (header(line, end, section, &in)) {
                if (was_in && !done) done = fprintf(f, "%s=%s\n", key, value);
            } else if (in && !done && value_of(line, end, key)) {
                done = fprintf(f, "%s=%s\n", key, value);
                continue;
            }
            fwrite(line, 1, end - line, f);
            fputc('\n', f);
        }
        if (!done && in) fprintf(f, "%s=%s\n", key, value);
        else if (!done) fprintf(f, "[%s]\n%s=%s\n", section, key, value);
        fclose(f);
    }
    free(text);
    free(file);
    free(path);
    free(value);
    free(key);
    free(section);
    return f != NULL;
}
