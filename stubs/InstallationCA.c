/* Stand-in for the maker's InstallationCA.dll: checks a user name and password with the portal at
   url:port and, when it answers OK, writes the agent's settings into configPath/buagent.cfg. */
#include <netdb.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int DoVerifyPortalCredential(const char *configPath, const char *url, int port, const char *userName, const char *password)
{
    char service[16], answer[16] = "", path[4096];
    struct addrinfo *list;
    int s = -1;
    snprintf(service, sizeof service, "%d", port);
    if (getaddrinfo(url, service, NULL, &list))
        return 0;
    for (struct addrinfo *a = list; a && s < 0; a = a->ai_next)
        if (connect(s = socket(a->ai_family, SOCK_STREAM, 0), a->ai_addr, a->ai_addrlen))
            s = close(s) - 1;
    freeaddrinfo(list);
    if (s < 0)
        return 0;
    FILE *portal = fdopen(s, "r+");
    fprintf(portal, "%s\n%s\n", userName, password);
    fflush(portal);
    fgets(answer, sizeof answer, portal);
    fclose(portal);
    snprintf(path, sizeof path, "%s/buagent.cfg", configPath);
    FILE *config = strcmp(answer, "OK\n") ? NULL : fopen(path, "w");
    if (!config)
        return 0;
    fprintf(config, "address=%s\nport=%d\nuser=%s\n", url, port, userName);
    return !fclose(config);
}
