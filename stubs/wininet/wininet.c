/* Stands in for wininet.dll's InternetGetCookieEx (the browser's cookie store) on Linux. It returns,
   as "name=value; name2=value2", the cookies the stand-in server's sign-in set for the host of the
   URL asked (all of them, or the one named). The server keeps them in $RALVALIA_STUB_DIR/cookies.txt,
   one "domain<TAB>name<TAB>value" line each. Mapped to wininet.dll by RalvaLia.DataProviders.dll.config. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static int domain_matches(const char *host, const char *domain)
{
	size_t hl, dl;
	if (*domain == '.')
		domain++;
	hl = strlen(host);
	dl = strlen(domain);
	return hl >= dl && strcasecmp(host + hl - dl, domain) == 0 && (hl == dl || host[hl - dl - 1] == '.');
}

int InternetGetCookieEx(const char *url, const char *cookieName, char *data, int *size, int flags, void *reserved)
{
	char path[4096], line[4096], host[256], out[16384] = "";
	const char *dir = getenv("RALVALIA_STUB_DIR"), *p = url ? strstr(url, "://") : NULL;
	size_t n = 0, len;
	FILE *f;

	p = p ? p + 3 : (url ? url : "");
	while (p[n] && p[n] != '/' && p[n] != ':' && n < sizeof host - 1) {
		host[n] = (char)tolower((unsigned char)p[n]);
		n++;
	}
	host[n] = 0;
	snprintf(path, sizeof path, "%s/cookies.txt", dir ? dir : "/tmp");
	if ((f = fopen(path, "r")) != NULL) {
		while (fgets(line, sizeof line, f)) {
			char *name = strchr(line, '\t'), *value = name ? strchr(name + 1, '\t') : NULL;
			if (!value)
				continue;
			*name++ = 0;
			*value++ = 0;
			value[strcspn(value, "\r\n")] = 0;
			if (domain_matches(host, line) && (!cookieName || strcmp(cookieName, name) == 0)
				&& strlen(out) + strlen(name) + strlen(value) + 4 < sizeof out)
				sprintf(out + strlen(out), "%s%s=%s", *out ? "; " : "", name, value);
		}
		fclose(f);
	}
	len = strlen(out);
	if (len == 0) {            /* no cookie for that host: ERROR_NO_MORE_ITEMS */
		*size = 0;
		return 0;
	}
	if (!data || *size < (int)len + 1) {   /* ERROR_INSUFFICIENT_BUFFER: the size needed */
		*size = (int)len + 1;
		return 0;
	}
	memcpy(data, out, len + 1);
	*size = (int)len + 1;
	return 1;
}
