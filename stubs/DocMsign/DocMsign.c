/* Stand-in for DocMsign.dll, the fiscal signing device's driver from the device maker: a plain device,
 * with only the functions that DallaDex's DocMsign.cs calls. It keeps one selected device, signs documents
 * with a hash of their bytes and a running counter, and writes its files into the device's base folder.
 * The tests' build compiles it with gcc into a file named .\DocMsign.dll, the name that the DllImport looks for. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum { ERR_SUCCESS = 0, ERR_BADARGUMENT = 1, ERR_FILEIO_ERROR = 2, ERR_INVALIDBASEDIR = 7, ERR_NOTSELECTED = 9, ERR_INVALID_SERIALNUMBER = 17 };

static int selected;
static char serial[64], base_dir[1024], last_sign[64];
static unsigned counter, z_number;

/* An AnsiBStr as the runtime frees it on 64-bit Linux: 4 zero bytes and the length before the text. */
static char *ansi_bstr(const char *text)
{
    uint32_t length = (uint32_t)strlen(text);
    char *block = calloc(1, 8 + length + 2);
    memcpy(block + 4, &length, 4);
    memcpy(block + 8, text, length);
    return block + 8;
}

int16_t CVB_FSL_SelectDevice(const char *serial_no, uint8_t type, const char *ip, const char *base, uint8_t port)
{
    struct stat info;
    if (serial_no == NULL || serial_no[0] == '\0')
        return ERR_INVALID_SERIALNUMBER;
    if (base == NULL || stat(base, &info) != 0 || !S_ISDIR(info.st_mode))
        return ERR_INVALIDBASEDIR;
    snprintf(serial, sizeof serial, "%s", serial_no);
    snprintf(base_dir, sizeof base_dir, "%s", base);
    selected = 1;
    return ERR_SUCCESS;
}

int16_t CVB_FSL_ReleaseDevice(void)
{
    selected = 0;
    return ERR_SUCCESS;
}

void FSL_SetDebug(const char *debug, const char *log_file, int enable) {}
void FSL_SetProgress(int enable, const char *progress) {}
void FSL_SetBackup(const char *backup_dir) {}

int16_t RET_FSL_SignDocument(const char *in_file, char **sign, char **path)
{
    char file_name[1200];
    uint64_t hash = 14695981039346656037ULL;
    int c;
    FILE *file;
    if (!selected)
        return ERR_NOTSELECTED;
    if ((file = fopen(in_file, "rb")) == NULL)
        return ERR_FILEIO_ERROR;
    while ((c = fgetc(file)) != EOF)
        hash = (hash ^ (uint8_t)c) * 1099511628211ULL;
    fclose(file);
    counter++;
    snprintf(last_sign, sizeof last_sign, "%016llX %04u", (unsigned long long)(hash ^ counter), counter);
    snprintf(file_name, sizeof file_name, "%s%s_%04u_s.txt", base_dir, serial, counter);
    if ((file = fopen(file_name, "w")) == NULL)
        return ERR_FILEIO_ERROR;
    fprintf(file, "%s\n", last_sign);
    fclose(file);
    *sign = ansi_bstr(last_sign);
    *path = ansi_bstr(file_name);
    return ERR_SUCCESS;
}

int16_t CVB_FSL_InvData(const char *afm_publisher, const char *afm_recipient, const char *customer_id, const char *invoice_type,
    const char *series, const char *invoice_no, const char *net_a, const char *net_b, const char *net_c, const char *net_d,
    const char *net_e, const char *vat_a, const char *vat_b, const char *vat_c, const char *vat_d, const char *total,
    const char *currency, char **sign)
{
    const char *fields[] = { afm_publisher, afm_recipient, customer_id, invoice_type, series, invoice_no, net_a, net_b,
        net_c, net_d, net_e, vat_a, vat_b, vat_c, vat_d, total, currency };
    char text[4096];
    size_t length;
    int i;
    if (!selected)
        return ERR_NOTSELECTED;
    length = snprintf(text, sizeof text, "%s %s-", last_sign, serial);
    for (i = 0; i < 17 && length < sizeof text; i++)
        length += snprintf(text + length, sizeof text - length, "%s;", fields[i]);
    *sign = ansi_bstr(text);
    return ERR_SUCCESS;
}

int16_t CVB_FSL_IssueZreport(void)
{
    char file_name[1200];
    FILE *file;
    if (!selected)
        return ERR_NOTSELECTED;
    snprintf(file_name, sizeof file_name, "%s%s_Z%04u.txt", base_dir, serial, ++z_number);
    if ((file = fopen(file_name, "w")) == NULL)
        return ERR_FILEIO_ERROR;
    fprintf(file, "Z %04u: %u documents\n", z_number, counter);
    fclose(file);
    counter = 0;
    return ERR_SUCCESS;
}

int CVB_FSL_PopupControl(void)
{
    return selected ? ERR_SUCCESS : ERR_NOTSELECTED;
}

int RegisterDevice(const char *key)
{
    return key != NULL && key[0] != '\0';
}

int16_t Upload_STXT_FILE(int *error_code, const char *server, int port, const char *path_file_name, const char *upload_file_name, const char *password)
{
    if (!selected)
        return ERR_NOTSELECTED;
    if (server == NULL || server[0] == '\0' || password == NULL || password[0] == '\0')
        return ERR_BADARGUMENT;
    *error_code = 0;
    return ERR_SUCCESS;
}
