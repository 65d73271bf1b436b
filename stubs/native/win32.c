/* Stand-in for the two Win32 calls the add-in makes: kernel32's GetShortPathName and
 * shell32's ShellExecute. Mono on Linux marshals their strings (CharSet.Auto, LPTStr)
 * as UTF-8 char*, and binds the plain names. */

#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <errno.h>
#include <unistd.h>

/* Linux has no short names: copies the path. Returns its length, or, when the buffer
 * is too small, the size needed including the terminator (buffer left alone). */
int GetShortPathName(const char *path, char *shortPath, int shortPathLength)
{
	int len;

	if (path == NULL)
		return 0;
	len = (int)strlen(path);
	if (shortPath == NULL || len + 1 > shortPathLength)
		return len + 1;
	memcpy(shortPath, path, len + 1);
	return len;
}

/* Opens the file or URL with the desktop's handler (xdg-open), without waiting for it.
 * Returns a value above 32 on success, an error code of 32 or less otherwise. */
int ShellExecute(void *hwnd, const char *operation, const char *file,
		const char *parameters, const char *directory, void *showCmd)
{
	pid_t pid;
	int status;

	if (file == NULL || *file == '\0')
		return 2;	/* ERROR_FILE_NOT_FOUND */

	pid = fork();
	if (pid < 0)
		return 8;	/* SE_ERR_OOM */
	if (pid == 0) {
		/* The child starts xdg-open in a grandchild and leaves at once, so the
		 * grandchild is adopted by init and never becomes our zombie. */
		setsid();
		if (fork() == 0) {
			if (directory != NULL && *directory != '\0' && chdir(directory) != 0)
				_exit(127);
			execlp("xdg-open", "xdg-open", file, (char *)NULL);
			_exit(127);
		}
		_exit(0);
	}
	while (waitpid(pid, &status, 0) < 0 && errno == EINTR)
		;
	return 42;
}
