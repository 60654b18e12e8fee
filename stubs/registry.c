/*
 * Stand-in for the Windows registry (Advapi32.dll), for running selmelin.Imaging under Mono on
 * Linux. It holds exactly the five functions the licence calls: RegOpenKeyA, RegCreateKeyA,
 * RegQueryValueExA, RegSetValueExA and RegCloseKey, for REG_SZ values only.
 *
 * Keys are folders and values are files holding the string, under the folder named by the
 * environment variable SELMELIN_REGISTRY (default: ~/.selmelin-registry). The predefined root
 * keys are the folders HKEY_CLASSES_ROOT, HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE and HKEY_USERS.
 * A key handle is the folder's path, allocated with malloc.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define REG_SZ 1

static const char *root_name(uintptr_t key)
{
	switch ((uint32_t)key) {
	case 0x80000000u: return "HKEY_CLASSES_ROOT";
	case 0x80000001u: return "HKEY_CURRENT_USER";
	case 0x80000002u: return "HKEY_LOCAL_MACHINE";
	case 0x80000003u: return "HKEY_USERS";
	default: return NULL;
	}
}

/* The folder of key (a root or an open key) and sub (backslashes as separators); malloc'ed. */
static char *key_path(void *key, const char *sub)
{
	const char *root = root_name((uintptr_t)key);
	const char *base = getenv("SELMELIN_REGISTRY");
	const char *home = getenv("HOME");
	char *path, *p;
	size_t len;

	if (root == NULL && key == NULL)
		return NULL;
	len = strlen(base ? base : (home ? home : ".")) + strlen(root ? root : (char *)key) + (sub ? strlen(sub) : 0) + 32;
	path = malloc(len);
	if (path == NULL)
		return NULL;
	if (root == NULL)
		snprintf(path, len, "%s", (char *)key);
	else if (base != NULL)
		snprintf(path, len, "%s/%s", base, root);
	else
		snprintf(path, len, "%s/.selmelin-registry/%s", home ? home : ".", root);
	if (sub != NULL && *sub != '\0') {
		p = path + strlen(path);
		snprintf(p, len - (p - path), "/%s", sub);
		for (; *p; p++)
			if (*p == '\\')
				*p = '/';
	}
	return path;
}

/* The file of value name under key, opened in mode; NULL when it cannot be. */
static FILE *open_value(void *key, const char *name, const char *mode)
{
	char *path = key_path(key, name);
	FILE *f = path ? fopen(path, mode) : NULL;
	free(path);
	return f;
}

static int make_dirs(char *path)
{
	char *p;
	for (p = path + 1; *p; p++) {
		if (*p == '/') {
			*p = '\0';
			if (mkdir(path, 0700) != 0 && errno != EEXIST) {
				*p = '/';
				return -1;
			}
			*p = '/';
		}
	}
	return (mkdir(path, 0700) != 0 && errno != EEXIST) ? -1 : 0;
}

static int open_key(void *key, const char *sub, void **result, int create)
{
	struct stat st;
	char *path = key_path(key, sub);

	if (path == NULL || result == NULL) {
		free(path);
		return ERROR_INVALID_HANDLE;
	}
	if (create && make_dirs(path) != 0) {
		free(path);
		return ERROR_ACCESS_DENIED;
	}
	if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) {
		free(path);
		return ERROR_FILE_NOT_FOUND;
	}
	*result = path;
	return ERROR_SUCCESS;
}

int RegOpenKeyA(void *key, const char *sub, void **result)
{
	return open_key(key, sub, result, 0);
}

int RegCreateKeyA(void *key, const char *sub, void **result)
{
	return open_key(key, sub, result, 1);
}

int RegCloseKey(void *key)
{
	if (root_name((uintptr_t)key) == NULL)
		free(key);
	return ERROR_SUCCESS;
}

int RegQueryValueExA(void *key, const char *name, uint32_t *reserved, uint32_t *type, unsigned char *data, uint32_t *size)
{
	FILE *f = open_value(key, name ? name : "", "rb");
	long len;
	int rc = ERROR_SUCCESS;

	(void)reserved;
	if (f == NULL)
		return ERROR_FILE_NOT_FOUND;
	fseek(f, 0, SEEK_END);
	len = ftell(f);
	fseek(f, 0, SEEK_SET);
	if (type != NULL)
		*type = REG_SZ;
	if (data != NULL) {
		if (size == NULL || *size < (uint32_t)len + 1)
			rc = ERROR_MORE_DATA;
		else if (fread(data, 1, len, f) != (size_t)len)
			rc = ERROR_ACCESS_DENIED;
		else
			data[len] = '\0';
	}
	if (size != NULL)
		*size = (uint32_t)len + 1;
	fclose(f);
	return rc;
}

int RegSetValueExA(void *key, const char *name, uint32_t reserved, uint32_t type, const unsigned char *data, uint32_t size)
{
	FILE *f;

	(void)reserved;
	if (type != REG_SZ)
		return ERROR_INVALID_PARAMETER;
	/* The terminating zero is not stored. */
	while (size > 0 && data[size - 1] == '\0')
		size--;
	f = open_value(key, name ? name : "", "wb");
	if (f == NULL)
		return ERROR_ACCESS_DENIED;
	fwrite(data, 1, size, f);
	fclose(f);
	return ERROR_SUCCESS;
}
