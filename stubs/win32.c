/* Stand-in for the Windows calls of kernel32.dll and user32.dll that the add-in makes,
 * which Mono cannot load here. HPZAdIn.dll.config maps both DLLs onto this library. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_MESSAGES 0x4000

static char *messages[MAX_MESSAGES];
static unsigned int message_count;
static pthread_mutex_t message_lock = PTHREAD_MUTEX_INITIALIZER;

/* Removable media are mounted under /media/ here. */
unsigned int GetDriveType(const char *root)
{
	struct stat st;

	if (root == NULL || stat(root, &st) != 0)
		return 1; /* DRIVE_NO_ROOT_DIR */
	return strncmp(root, "/media/", 7) == 0 ? 2 /* DRIVE_REMOVABLE */ : 3 /* DRIVE_FIXED */;
}

/* The same id for the same name, counted up from 0xC000; 0 once all ids are taken. */
unsigned int RegisterWindowMessage(const char *name)
{
	unsigned int i;

	pthread_mutex_lock(&message_lock);
	for (i = 0; i < message_count && strcmp(messages[i], name) != 0; i++)
		;
	if (i == message_count && i < MAX_MESSAGES)
		messages[message_count++] = strdup(name);
	pthread_mutex_unlock(&message_lock);
	return i < MAX_MESSAGES ? 0xC000 + i : 0;
}

/* No other window listens here, so a posted message is taken and dropped. */
int PostMessage(void *window, unsigned int message, void *wparam, void *lparam)
{
	return 1;
}
