/* Stand-in for kernel32.dll's RegisterApplicationRestart (Windows restarts a registered program after a
   crash, hang or update): records the request and returns 0 (S_OK). Built as libkernel32.dll.so, the
   name .NET probes for [DllImport("kernel32.dll")] on Linux. */
#include <stdio.h>
#include <stdlib.h>

unsigned int RegisterApplicationRestart(const unsigned short *pwzCommandLine, int dwFlags)
{
	char line[512], path[4096];
	const char *dir = getenv("SIGNAGE_APPDATA");
	int n = snprintf(line, 256, "RegisterApplicationRestart flags=%d commandLine=", dwFlags);
	FILE *f;
	for (const unsigned short *c = pwzCommandLine; c && *c && n < (int)sizeof line - 1; c++) line[n++] = *c < 128 ? (char)*c : '?';
	line[n] = 0;
	if (dir && *dir && snprintf(path, sizeof path, "%s/restart-requests.log", dir) < (int)sizeof path && (f = fopen(path, "a"))) {
		fprintf(f, "%s\n", line);
		fclose(f);
	}
	printf("kernel32 stand-in: %s\n", line);
	fflush(stdout);
	return 0;
}
