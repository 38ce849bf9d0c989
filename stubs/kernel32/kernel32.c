/*
 * 代替品 (stand-in): Windows の kernel32.dll の GetPrivateProfileString。
 * Windows 以外のビルドでだけ libkernel32.so にビルドされ、Mono の dllmap で割り当てられる。
 * INI ファイルを実際に読む: セクション名・キー名は大文字小文字を区別せず、キーと値の前後の空白は除き、
 * ';' で始まる行はコメント。見つからなければ既定値。値は nSize-1 文字までで切り、コピーした文字数を返す。
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* 前後の空白を除く */
static char *trim(char *s)
{
    char *e;

    while (isspace((unsigned char)*s)) {
        s++;
    }
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) {
        *--e = '\0';
    }
    return s;
}

/* 値を nSize-1 文字までコピーし、コピーした文字数を返す */
static unsigned int copy_value(const char *value, char *returned, unsigned int size)
{
    size_t n = strlen(value);

    if (size == 0) {
        return 0;
    }
    if (n > size - 1) {
        n = size - 1;
    }
    memcpy(returned, value, n);
    returned[n] = '\0';
    return (unsigned int)n;
}

unsigned int GetPrivateProfileString(const char *appName, const char *keyName, const char *defaultValue,
                                     char *returned, unsigned int size, const char *fileName)
{
    char line[1024];
    char *p;
    char *sep;
    int inSection = 0;
    FILE *fp = fopen(fileName, "r");

    if (fp != NULL) {
        while (fgets(line, sizeof line, fp) != NULL) {
            p = trim(line);
            if (*p == ';' || *p == '\0') {
                continue;
            }
            if (*p == '[') {
                sep = strchr(p, ']');
                if (sep != NULL) {
                    *sep = '\0';
                }
                inSection = strcasecmp(trim(p + 1), appName) == 0;
                continue;
            }
            sep = strchr(p, '=');
            if (inSection && sep != NULL) {
                *sep = '\0';
                if (strcasecmp(trim(p), keyName) == 0) {
                    fclose(fp);
                    return copy_value(trim(sep + 1), returned, size);
                }
            }
        }
        fclose(fp);
    }
    return copy_value(defaultValue != NULL ? defaultValue : "", returned, size);
}
