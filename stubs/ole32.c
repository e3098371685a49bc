/*
 * Stand-in for Windows' ole32.dll and the Japanese IME's COM class "MSIME.Japan" (IFELanguage),
 * which these machines lack. Built into libole32.so; Mono finds it through LD_LIBRARY_PATH.
 * It holds the COM calls that ImeLanguage makes and nothing more. Its IFELanguage object has no
 * kanji dictionary: the reading it gives turns katakana into hiragana and leaves every other
 * character as it is. It is a plain stand-in for the IME, not the IME.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;

typedef struct {
	uint32_t Data1;
	uint16_t Data2, Data3;
	uint8_t Data4[8];
} GUID;

#define S_OK ((HRESULT)0)
#define S_FALSE ((HRESULT)1)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define CO_E_NOTINITIALIZED ((HRESULT)0x800401F0)
#define CO_E_CLASSSTRING ((HRESULT)0x800401F3)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

#define FELANG_REQ_REV 0x30000

/* The class id this stand-in gives "MSIME.Japan"; any id works, since only it hands it out. */
static const GUID CLSID_StandInIme = {0x5c2b8f3e, 0x41d7, 0x4a6b, {0x9e, 0x0c, 0x7d, 0x13, 0x62, 0xa8, 0xf4, 0x21}};
static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const GUID IID_IFELanguage = {0x019f7152, 0xe6db, 0x11d0, {0x83, 0xc3, 0x00, 0xc0, 0x4f, 0xdd, 0xb8, 0x2e}};

/* The head of the native MORRSLT: the fields after the output's length are not filled. */
typedef struct {
	uint32_t dwSize;
	WCHAR *pwchOutput;
	uint16_t cchOutput;
} MORRSLT;

typedef struct FELanguage FELanguage;

typedef struct {
	HRESULT (*QueryInterface)(FELanguage *self, const GUID *riid, void **ppv);
	uint32_t (*AddRef)(FELanguage *self);
	uint32_t (*Release)(FELanguage *self);
	HRESULT (*Open)(FELanguage *self);
	HRESULT (*Close)(FELanguage *self);
	HRESULT (*GetJMorphResult)(FELanguage *self, uint32_t dwRequest, uint32_t dwCMode, int32_t cwchInput,
		const WCHAR *pwchInput, uint32_t *pfCInfo, MORRSLT **ppResult);
} FELanguageVtbl;

struct FELanguage {
	const FELanguageVtbl *vtbl;
	uint32_t refs;
};

static int initCount = 0;

static HRESULT FELanguage_QueryInterface(FELanguage *self, const GUID *riid, void **ppv)
{
	if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(riid, &IID_IFELanguage, sizeof(GUID)) != 0) {
		*ppv = NULL;
		return E_NOINTERFACE;
	}
	self->refs++;
	*ppv = self;
	return S_OK;
}

static uint32_t FELanguage_AddRef(FELanguage *self)
{
	return ++self->refs;
}

static uint32_t FELanguage_Release(FELanguage *self)
{
	uint32_t refs = --self->refs;
	if (refs == 0)
		free(self);
	return refs;
}

static HRESULT FELanguage_Open(FELanguage *self)
{
	return S_OK;
}

static HRESULT FELanguage_Close(FELanguage *self)
{
	return S_OK;
}

/* The result block holds the MORRSLT and its output behind it; like the IME's, it is the
 * caller's to free. */
static HRESULT FELanguage_GetJMorphResult(FELanguage *self, uint32_t dwRequest, uint32_t dwCMode, int32_t cwchInput,
	const WCHAR *pwchInput, uint32_t *pfCInfo, MORRSLT **ppResult)
{
	if (dwRequest != FELANG_REQ_REV)
		return E_NOTIMPL;
	size_t size = sizeof(MORRSLT) + (cwchInput + 1) * sizeof(WCHAR);
	MORRSLT *result = calloc(1, size);
	if (result == NULL)
		return E_OUTOFMEMORY;
	WCHAR *output = (WCHAR *)(result + 1);
	for (int i = 0; i < cwchInput; i++) {
		WCHAR c = pwchInput[i];
		/* Katakana ァ (U+30A1) to ヶ (U+30F6) lie 0x60 above their hiragana. */
		output[i] = (c >= 0x30A1 && c <= 0x30F6) ? c - 0x60 : c;
	}
	result->dwSize = (uint32_t)size;
	result->pwchOutput = output;
	result->cchOutput = (uint16_t)cwchInput;
	*ppResult = result;
	return S_OK;
}

static const FELanguageVtbl FELanguage_Vtbl = {
	FELanguage_QueryInterface,
	FELanguage_AddRef,
	FELanguage_Release,
	FELanguage_Open,
	FELanguage_Close,
	FELanguage_GetJMorphResult,
};

HRESULT CoInitialize(void *pvReserved)
{
	return initCount++ == 0 ? S_OK : S_FALSE;
}

void CoUninitialize(void)
{
	if (initCount > 0)
		initCount--;
}

HRESULT CLSIDFromString(const WCHAR *lpsz, GUID *pclsid)
{
	static const char name[] = "MSIME.Japan";
	size_t i;
	for (i = 0; lpsz != NULL && name[i] != '\0' && lpsz[i] == (WCHAR)name[i]; i++)
		;
	if (lpsz == NULL || name[i] != '\0' || lpsz[i] != 0)
		return CO_E_CLASSSTRING;
	*pclsid = CLSID_StandInIme;
	return S_OK;
}

HRESULT CoCreateInstance(const GUID *rclsid, void *pUnkOuter, uint32_t dwClsContext, const GUID *riid, void **ppv)
{
	*ppv = NULL;
	if (initCount == 0)
		return CO_E_NOTINITIALIZED;
	if (memcmp(rclsid, &CLSID_StandInIme, sizeof(GUID)) != 0)
		return REGDB_E_CLASSNOTREG;
	FELanguage *object = malloc(sizeof(FELanguage));
	if (object == NULL)
		return E_OUTOFMEMORY;
	object->vtbl = &FELanguage_Vtbl;
	object->refs = 1;
	HRESULT hr = FELanguage_QueryInterface(object, riid, ppv);
	FELanguage_Release(object);
	return hr;
}
