/* A stand-in for the Windows profile API (kernel32's WritePrivateProfileString and
 * GetPrivateProfileString), for running the library off Windows. The build compiles it into
 * libkernel32.so beside ObviRio.dll, where Mono finds it for DllImport("kernel32").
 * Strings arrive as UTF-16; the file holds UTF-8 "[section]" and "key=value" lines. */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

static char *to_utf8(const wchar16 *s)
{
    if (!s) return NULL;
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* Copies s into buf as UTF-16, at most size - 1 units and a terminator; gives the units copied. */
static int copy_utf16(const char *s, wchar16 *buf, int size)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    if (size <= 0) return 0;
    while (*p && n < size - 1) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 1 >= size - 1) break;
            c -= 0x10000;
            buf[n++] = 0xD800 | c >> 10;
            c = 0xDC00 | (c & 0x3FF);
        }
        buf[n++] = c;
    }
    buf[n] = 0;
    return n;
}

/* A backslash separates folders, as on Windows. */
static char *file_path(const wchar16 *name)
{
    char *path = to_utf8(name);
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    return path;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    rewind(f);
    char *text = malloc(n + 1);
    text[fread(text, 1, n, f)] = 0;
    fclose(f);
    return text;
}

/* Cuts the next line off *rest and gives it without surrounding white space, or NULL at the end. */
static char *next_line(char **rest)
{
    char *line = *rest, *end;
    if (!line || !*line) return NULL;
    end = strchr(line, '\n');
    *rest = end ? end + 1 : NULL;
    if (end) *end = 0;
    while (isspace((unsigned char)*line)) line++;
    end = line + strlen(line);
    while (end > line && isspace((unsigned char)end[-1])) *--end = 0;
    return line;
}

static int is_section(const char *line, const char *section)
{
    size_t n = strlen(section);
    return line[0] == '[' && strncasecmp(line + 1, section, n) == 0 && line[n + 1] == ']';
}

/* Gives the value that line sets for key, or NULL when it sets no such key. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    size_t n = eq ? eq - line : 0;
    while (n && isspace((unsigned char)line[n - 1])) n--;
    if (!eq || n != strlen(key) || strncasecmp(line, key, n)) return NULL;
    for (eq++; isspace((unsigned char)*eq); eq++) ;
    return eq;
}

/* A null key deletes the section, a null value the key; else the key is set, and its section
 * and the file are added when missing. */
long WritePrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *file)
{
    if (!section) return 0;
    char *path = file_path(file), *text = read_file(path), *rest = text, *line, *out;
    char *sec = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value);
    size_t len;
    FILE *o = open_memstream(&out, &len);
    int in = 0, seen = 0, put = !k || !v;
    while ((line = next_line(&rest))) {
        if (line[0] == '[') {
            if (in && !put) { fprintf(o, "%s=%s\n", k, v); put = 1; }
            in = is_section(line, sec);
            seen |= in;
            if (in && !k) continue;
        } else if (in && (!k || value_of(line, k))) {
            if (!put) { fprintf(o, "%s=%s\n", k, v); put = 1; }
            continue;
        }
        fprintf(o, "%s\n", line);
    }
    if (!put && !seen) fprintf(o, "[%s]\n", sec);
    if (!put) fprintf(o, "%s=%s\n", k, v);
    fclose(o);
    FILE *f = fopen(path, "wb");
    long ok = f && fwrite(out, 1, len, f) == len;
    if (f) fclose(f);
    free(path); free(text); free(sec); free(k); free(v); free(out);
    return ok;
}

/* Copies the key's value, or def when the file, section or key is missing; gives its length. */
int GetPrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *def, wchar16 *buf, int size, const wchar16 *file)
{
    char *path = file_path(file), *text = read_file(path), *rest = text, *line, *found = NULL;
    char *sec = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def);
    int in = 0;
    while (sec && k && !found && (line = next_line(&rest))) {
        if (line[0] == '[') in = is_section(line, sec);
        else if (in) found = value_of(line, k);
    }
    int n = copy_utf16(found ? found : d ? d : "", buf, size);
    free(path); free(text); free(sec); free(k); free(d);
    return n;
}
