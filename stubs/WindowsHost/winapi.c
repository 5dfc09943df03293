/*
 * Stand-in for the Windows DLL entry points the tool calls, built as libwininet.so,
 * libiphlpapi.so and libkernel32.so (Mono loads lib<name>.so for [DllImport("<name>.dll")]).
 * SendARP answers from hostdata/arp.txt beside the library; no packet is sent.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dlfcn.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20
#define ERROR_BAD_NET_NAME 67

/* Connected when a non-loopback IPv4 interface is up. */
int InternetGetConnectedState(uint32_t *flags, uint32_t reserved)
{
    struct ifaddrs *list, *ifa;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) == 0) {
        for (ifa = list; ifa != NULL; ifa = ifa->ifa_next) {
            if (ifa->ifa_addr != NULL && ifa->ifa_addr->sa_family == AF_INET
                && (ifa->ifa_flags & IFF_UP) && (ifa->ifa_flags & IFF_RUNNING) && !(ifa->ifa_flags & IFF_LOOPBACK)) {
                connected = 1;
            }
        }
        freeifaddrs(list);
    }
    *flags = connected ? INTERNET_CONNECTION_LAN : INTERNET_CONNECTION_OFFLINE;
    return connected;
}

static void host_data_path(char *path, size_t size, const char *name)
{
    Dl_info info;
    const char *slash;
    dladdr((void *)host_data_path, &info);
    slash = strrchr(info.dli_fname, '/');
    snprintf(path, size, "%.*s/hostdata/%s", slash ? (int)(slash - info.dli_fname) : 1, slash ? info.dli_fname : ".", name);
}

/* destIP is an in_addr; arp.txt holds lines "<IPv4> <MAC as AA-BB-CC-DD-EE-FF>". */
int SendARP(int32_t destIP, int32_t srcIP, unsigned char *macAddr, int32_t *macAddrLen)
{
    char path[4096], ip[64], mac[64];
    struct in_addr addr;
    unsigned int b[6];
    int result = ERROR_BAD_NET_NAME, i;
    FILE *file;
    (void)srcIP;
    host_data_path(path, sizeof path, "arp.txt");
    file = fopen(path, "r");
    if (file == NULL) {
        return ERROR_BAD_NET_NAME;
    }
    while (fscanf(file, "%63s %63s", ip, mac) == 2) {
        if (inet_pton(AF_INET, ip, &addr) == 1 && (int32_t)addr.s_addr == destIP && *macAddrLen >= 6
            && sscanf(mac, "%2x-%2x-%2x-%2x-%2x-%2x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) == 6) {
            for (i = 0; i < 6; i++) {
                macAddr[i] = (unsigned char)b[i];
            }
            *macAddrLen = 6;
            result = 0;
            break;
        }
    }
    fclose(file);
    return result;
}

/* Reads the whole INI file as UTF-16 units (UTF-16LE with BOM as SecEdit writes it, else UTF-8). */
static uint16_t *read_utf16(const char *path, size_t *count)
{
    FILE *file = fopen(path, "rb");
    unsigned char *bytes;
    uint16_t *text;
    long size, i;
    size_t n = 0;
    if (file == NULL) {
        return NULL;
    }
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    bytes = malloc(size + 1);
    text = malloc((size + 1) * sizeof(uint16_t));
    size = (long)fread(bytes, 1, size, file);
    fclose(file);
    if (size >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE) {
        for (i = 2; i + 1 < size; i += 2) {
            text[n++] = (uint16_t)(bytes[i] | (bytes[i + 1] << 8));
        }
    } else {
        i = (size >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF) ? 3 : 0;
        while (i < size) {
            uint32_t c = bytes[i];
            int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            c = extra == 3 ? c & 0x07 : extra == 2 ? c & 0x0F : extra == 1 ? c & 0x1F : c;
            for (i++; extra > 0 && i < size; extra--, i++) {
                c = (c << 6) | (bytes[i] & 0x3F);
            }
            if (c >= 0x10000) {
                c -= 0x10000;
                text[n++] = (uint16_t)(0xD800 | (c >> 10));
                text[n++] = (uint16_t)(0xDC00 | (c & 0x3FF));
            } else {
                text[n++] = (uint16_t)c;
            }
        }
    }
    free(bytes);
    *count = n;
    return text;
}

static int same_name(const uint16_t *a, size_t length, const uint16_t *b)
{
    size_t i;
    for (i = 0; i < length; i++) {
        uint16_t x = a[i], y = b[i];
        if (y == 0) {
            return 0;
        }
        if (x >= 'a' && x <= 'z') x -= 32;
        if (y >= 'a' && y <= 'z') y -= 32;
        if (x != y) {
            return 0;
        }
    }
    return b[length] == 0;
}

static int is_blank(uint16_t c)
{
    return c == ' ' || c == '\t';
}

uint32_t GetPrivateProfileStringW(const uint16_t *appName, const uint16_t *keyName, const uint16_t *defaultValue,
                                  uint16_t *returned, uint32_t size, const uint16_t *fileName)
{
    char path[4096];
    size_t count = 0, pos = 0, i = 0;
    const uint16_t *value = defaultValue;
    size_t valueLength = 0;
    uint16_t *text;
    int inSection = 0;
    while (fileName[i] != 0 && i < sizeof path - 1) {
        path[i] = (char)fileName[i];
        i++;
    }
    path[i] = 0;
    while (defaultValue != NULL && defaultValue[valueLength] != 0) {
        valueLength++;
    }
    text = read_utf16(path, &count);
    while (text != NULL && pos < count) {
        size_t start = pos, end, nameEnd;
        while (pos < count && text[pos] != '\n') {
            pos++;
        }
        end = pos++;
        while (end > start && (text[end - 1] == '\r' || is_blank(text[end - 1]))) {
            end--;
        }
        while (start < end && is_blank(text[start])) {
            start++;
        }
        if (start < end && text[start] == '[') {
            nameEnd = start + 1;
            while (nameEnd < end && text[nameEnd] != ']') {
                nameEnd++;
            }
            inSection = same_name(text + start + 1, nameEnd - start - 1, appName);
            continue;
        }
        for (nameEnd = start; nameEnd < end && text[nameEnd] != '='; nameEnd++) {
        }
        if (!inSection || nameEnd == end) {
            continue;
        }
        i = nameEnd;
        while (i > start && is_blank(text[i - 1])) {
            i--;
        }
        if (same_name(text + start, i - start, keyName)) {
            for (start = nameEnd + 1; start < end && is_blank(text[start]); start++) {
            }
            value = text + start;
            valueLength = end - start;
            break;
        }
    }
    if (size == 0) {
        free(text);
        return 0;
    }
    if (valueLength > size - 1) {
        valueLength = size - 1;
    }
    for (i = 0; i < valueLength; i++) {
        returned[i] = value[i];
    }
    returned[valueLength] = 0;
    free(text);
    return (uint32_t)valueLength;
}
