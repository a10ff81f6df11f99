/*
 * Stand-in for the Windows dnsapi.dll, which DnsApiWrapper/DNS.cs calls through
 * DllImport("dnsapi.dll"). Built as libdnsapi.so, the name Mono probes for it.
 *
 * Exports DnsQuery_A and DnsRecordListFree. Instead of asking a DNS server it answers A and MX
 * queries (and ALL) from a plain zone file named by the environment variable ZALLALIO_DNS_ZONE,
 * one record a line, '#' starting a comment:
 *     example.test      MX  10 mx1.example.test
 *     mx1.example.test  A   127.0.0.1
 *
 * Records are laid out as DNS.cs reads them on 64-bit: a 32-byte DNS_RECORD header with the
 * type data right after it. Each answer is one malloc'd block that starts with its first record,
 * so DnsRecordListFree frees it in one call.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <arpa/inet.h>

#define DNS_TYPE_A 1
#define DNS_TYPE_MX 15
#define DNS_TYPE_ALL 255
#define ERROR_INVALID_PARAMETER 87
#define DNS_ERROR_RCODE_SERVER_FAILURE 9002
#define DNS_ERROR_RCODE_NAME_ERROR 9003
#define DNS_INFO_NO_RECORDS 9501

typedef struct DNS_RECORD
{
	struct DNS_RECORD *pNext;
	char *pName;
	uint16_t wType;
	uint16_t wDataLength;
	uint32_t flags;
	uint32_t dwTtl;
	uint32_t dwReserved;
} DNS_RECORD;

typedef struct
{
	char *pNameExchange;
	uint16_t wPreference;
	uint16_t wPad;
} DNS_MX_DATA;

typedef struct
{
	uint16_t type;
	uint16_t preference;
	uint32_t ip;
	char name[256];
	char exchange[256];
} ZONE_ENTRY;

/* Compares names case-insensitively, ignoring one trailing dot on either. */
static int SameName(const char *a, const char *b)
{
	size_t la = strlen(a), lb = strlen(b);
	if(la > 0 && a[la - 1] == '.') la--;
	if(lb > 0 && b[lb - 1] == '.') lb--;
	return la == lb && strncasecmp(a, b, la) == 0;
}

/* Reads one zone line into e; returns 0 for blank, comment or unusable lines. */
static int ParseLine(char *line, ZONE_ENTRY *e)
{
	char *save = NULL, *name, *type, *f1, *f2;
	char *hash = strchr(line, '#');
	if(hash != NULL)
		*hash = '\0';
	name = strtok_r(line, " \t\r\n", &save);
	type = strtok_r(NULL, " \t\r\n", &save);
	f1 = strtok_r(NULL, " \t\r\n", &save);
	f2 = strtok_r(NULL, " \t\r\n", &save);
	if(name == NULL || type == NULL || f1 == NULL || strlen(name) >= sizeof(e->name))
		return 0;
	memset(e, 0, sizeof(*e));
	strcpy(e->name, name);
	if(strcasecmp(type, "A") == 0)
	{
		e->type = DNS_TYPE_A;
		return inet_pton(AF_INET, f1, &e->ip) == 1;
	}
	if(strcasecmp(type, "MX") == 0 && f2 != NULL && strlen(f2) < sizeof(e->exchange))
	{
		e->type = DNS_TYPE_MX;
		e->preference = (uint16_t)atoi(f1);
		strcpy(e->exchange, f2);
		return 1;
	}
	return 0;
}

uint32_t DnsQuery_A(const char *name, uint16_t type, uint32_t options, uint32_t extra, DNS_RECORD **ppResults, uint32_t reserved)
{
	const char *zone = getenv("ZALLALIO_DNS_ZONE");
	ZONE_ENTRY *hits = NULL;
	size_t count = 0, capacity = 0, size = 0, i;
	int nameFound = 0;
	char line[1024];
	FILE *f;
	char *block;
	DNS_RECORD *prev = NULL;

	if(name == NULL || ppResults == NULL)
		return ERROR_INVALID_PARAMETER;
	if(zone == NULL || (f = fopen(zone, "r")) == NULL)
		return DNS_ERROR_RCODE_SERVER_FAILURE;

	while(fgets(line, sizeof(line), f) != NULL)
	{
		ZONE_ENTRY e;
		if(!ParseLine(line, &e) || !SameName(e.name, name))
			continue;
		nameFound = 1;
		if(type != DNS_TYPE_ALL && type != e.type)
			continue;
		if(count == capacity)
		{
			ZONE_ENTRY *grown = realloc(hits, (capacity = capacity * 2 + 4) * sizeof(ZONE_ENTRY));
			if(grown == NULL)
				break;
			hits = grown;
		}
		hits[count++] = e;
	}
	fclose(f);

	if(count == 0)
	{
		free(hits);
		return nameFound ? DNS_INFO_NO_RECORDS : DNS_ERROR_RCODE_NAME_ERROR;
	}

	/* One block per answer: the records with their data, then the names they point to. */
	for(i = 0; i < count; i++)
		size += sizeof(DNS_RECORD) + (hits[i].type == DNS_TYPE_MX ? sizeof(DNS_MX_DATA) + strlen(hits[i].exchange) + 1 : sizeof(uint32_t)) + strlen(hits[i].name) + 1 + 8;
	block = malloc(size);
	if(block == NULL)
	{
		free(hits);
		return DNS_ERROR_RCODE_SERVER_FAILURE;
	}

	for(i = 0; i < count; i++)
	{
		DNS_RECORD *r = (DNS_RECORD *)block;
		block += sizeof(DNS_RECORD);
		memset(r, 0, sizeof(*r));
		r->wType = hits[i].type;
		r->flags = 0x19; /* answer section, ANSI names */
		r->dwTtl = 3600;
		if(hits[i].type == DNS_TYPE_MX)
		{
			DNS_MX_DATA *mx = (DNS_MX_DATA *)block;
			block += sizeof(DNS_MX_DATA);
			r->wDataLength = sizeof(DNS_MX_DATA);
			mx->wPreference = hits[i].preference;
			mx->wPad = 0;
			mx->pNameExchange = strcpy(block, hits[i].exchange);
			block += strlen(block) + 1;
		}
		else
		{
			r->wDataLength = sizeof(uint32_t);
			memcpy(block, &hits[i].ip, sizeof(uint32_t)); /* network byte order */
			block += sizeof(uint32_t);
		}
		r->pName = strcpy(block, hits[i].name);
		block += strlen(block) + 1;
		block = (char *)(((uintptr_t)block + 7) & ~(uintptr_t)7);
		if(prev == NULL)
			*ppResults = r;
		else
			prev->pNext = r;
		prev = r;
	}
	free(hits);
	return 0;
}

void DnsRecordListFree(DNS_RECORD *list, int freeType)
{
	free(list);
}
