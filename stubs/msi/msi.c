/* Stand-in for the three Windows Installer (msi.dll) functions RemovePreWiXPCST calls; not Windows Installer.
 *
 * Built as libmsi.dll.so (build.sh), which Mono loads for DllImport("msi.dll"). The installed products are the
 * lines of the text file named by the environment variable MSI_STANDIN_PRODUCTS, one product a line:
 *     <upgrade code> <product code> <context>
 * with context one of usermanaged, userunmanaged, machine (MSIINSTALLCONTEXT). An unset variable or a missing
 * file means no products. Codes are compared without regard to case. Strings are UTF-16 (2-byte units).
 * The list holds no users: user SIDs passed in are not checked, and the SID handed back is empty.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#define ERROR_SUCCESS 0u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_INSTALL_FAILURE 1603u
#define ERROR_UNKNOWN_PRODUCT 1605u
#define INSTALLSTATE_ABSENT 2
#define MAX_PRODUCTS 256
#define CODE_LEN 39

struct product
{
	char upgrade[CODE_LEN];
	char code[CODE_LEN];
	uint32_t context;
	char line[256];
};

/* Reads the list file, every line kept (a line that is no product gets context 0); returns the number read. */
static int read_products(struct product *list)
{
	const char *path = getenv("MSI_STANDIN_PRODUCTS");
	FILE *f = path ? fopen(path, "r") : NULL;
	char line[256], ctx[32];
	int n = 0;
	if (!f)
		return 0;
	while (n < MAX_PRODUCTS && fgets(line, sizeof line, f))
	{
		struct product *p = &list[n];
		if (sscanf(line, "%38s %38s %31s", p->upgrade, p->code, ctx) != 3)
			p->upgrade[0] = p->code[0] = ctx[0] = 0;
		p->context = !strcmp(ctx, "usermanaged") ? 1 : !strcmp(ctx, "userunmanaged") ? 2 : !strcmp(ctx, "machine") ? 4 : 0;
		strcpy(p->line, line);
		n++;
	}
	fclose(f);
	return n;
}

/* Compares a UTF-16 code with an ASCII one, ignoring case. */
static int same_code(const uint16_t *w, const char *a)
{
	for (; *w && *a; w++, a++)
		if (*w > 127 || tolower(*w) != tolower((unsigned char)*a))
			return 0;
	return *w == 0 && *a == 0;
}

/* Copies an ASCII code into a UTF-16 buffer, null included. */
static void put_code(uint16_t *w, const char *a)
{
	while ((*w++ = (unsigned char)*a++))
		;
}

/* Products with the upgrade code, as read at index 0 of an enumeration and kept for the calling thread,
 * so that removing one of them while enumerating moves no other to a different index. */
static __thread char related[MAX_PRODUCTS][CODE_LEN];
static __thread int related_count;

uint32_t MsiEnumRelatedProductsW(const uint16_t *upgradeCode, uint32_t reserved, uint32_t index, uint16_t *productBuf)
{
	struct product list[MAX_PRODUCTS];
	if (!upgradeCode || reserved != 0 || !productBuf)
		return ERROR_INVALID_PARAMETER;
	if (index == 0)
	{
		int n = read_products(list), i, j;
		related_count = 0;
		for (i = 0; i < n; i++)
		{
			if (!list[i].context || !same_code(upgradeCode, list[i].upgrade))
				continue;
			for (j = 0; j < related_count && strcasecmp(related[j], list[i].code); j++)
				;
			if (j == related_count)
				strcpy(related[related_count++], list[i].code);
		}
	}
	if (index >= (uint32_t)related_count)
		return ERROR_NO_MORE_ITEMS;
	put_code(productBuf, related[index]);
	return ERROR_SUCCESS;
}

uint32_t MsiEnumProductsExW(const uint16_t *productCode, const uint16_t *userSid, uint32_t context, uint32_t index,
	uint16_t *installedProductCode, uint32_t *installedContext, uint16_t *sid, uint32_t *sidLength)
{
	struct product list[MAX_PRODUCTS];
	int n = read_products(list), i, c;
	(void)userSid;
	if (sid && !sidLength)
		return ERROR_INVALID_PARAMETER;
	/* Managed per-user, then unmanaged per-user, then per-machine: the order MsiConfigureProductW picks a copy in. */
	for (c = 1; c <= 4; c <<= 1)
		for (i = 0; i < n; i++)
		{
			if ((productCode && !same_code(productCode, list[i].code)) || !(list[i].context & context & c) || index-- > 0)
				continue;
			if (installedProductCode)
				put_code(installedProductCode, list[i].code);
			if (installedContext)
				*installedContext = list[i].context;
			if (sid && *sidLength < 1)
				return *sidLength = 0, ERROR_MORE_DATA;
			if (sid)
				sid[0] = 0;
			if (sidLength)
				*sidLength = 0;
			return ERROR_SUCCESS;
		}
	return ERROR_NO_MORE_ITEMS;
}

uint32_t MsiConfigureProductW(const uint16_t *productCode, int32_t installLevel, int32_t installState)
{
	struct product list[MAX_PRODUCTS];
	int n = read_products(list), i, found = -1;
	FILE *f;
	(void)installLevel;
	if (!productCode)
		return ERROR_INVALID_PARAMETER;
	/* The copy the caller sees: managed per-user first, then unmanaged per-user, then per-machine. */
	for (i = 0; i < n; i++)
		if (list[i].context && same_code(productCode, list[i].code) && (found < 0 || list[i].context < list[found].context))
			found = i;
	if (found < 0)
		return ERROR_UNKNOWN_PRODUCT;
	if (installState != INSTALLSTATE_ABSENT)
		return ERROR_SUCCESS;
	f = fopen(getenv("MSI_STANDIN_PRODUCTS"), "w");
	if (!f)
		return ERROR_INSTALL_FAILURE;
	for (i = 0; i < n; i++)
		if (i != found)
			fputs(list[i].line, f);
	fclose(f);
	return ERROR_SUCCESS;
}
