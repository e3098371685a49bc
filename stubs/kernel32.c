/*
 * Stand-in for FormatMessage in Windows' kernel32.dll and the system's message table, which these
 * machines lack. Built into libkernel32.so; Cyvino.Components.dll.config sends kernel32.dll to it.
 * It knows only the texts of the HRESULTs that the ole32 stand-in returns, and returns 0, as for
 * an unknown message, for any other. The buffer holds 8-bit characters.
 */
#include <stdint.h>
#include <string.h>

static const struct {
	uint32_t code;
	const char *text;
} messages[] = {
	{0x800401F3, "Invalid class string\r\n"},
	{0x800401F0, "CoInitialize has not been called.\r\n"},
	{0x80040154, "Class not registered\r\n"},
	{0x80004002, "No such interface supported\r\n"},
};

int FormatMessage(int dwFlags, const void *lpSource, int dwMessageId, int dwLanguageId, char *lpBuffer, int nSize,
	void *arguments)
{
	for (size_t i = 0; i < sizeof(messages) / sizeof(messages[0]); i++) {
		size_t length = strlen(messages[i].text);
		if (messages[i].code == (uint32_t)dwMessageId && length < (size_t)nSize) {
			memcpy(lpBuffer, messages[i].text, length + 1);
			return (int)length;
		}
	}
	return 0;
}
