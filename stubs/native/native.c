/* Stand-in for the native code that the externs of Module call ("native"): the Windows C runtime
   and API, and the native C++ half of the module (its VALNEVIA classes and the clients'
   constructors), which are not here. Only the functions that the managed code, or a test's own call,
   reaches. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t wchar16;

/* A VALNEVIAString as this stand-in lays out its 16 bytes: its UTF-16 text, zero-terminated, and
   its length. A client holds four at 4, 20, 36 and 52, so they need not be aligned. */
typedef struct __attribute__((packed)) {
	wchar16 *text;
	uint64_t length;
} VALNEVIAString;

/* A text literals collection: its strings and their count. */
typedef struct __attribute__((packed)) {
	VALNEVIAString *items;
	uint64_t count;
} VALNEVIATextLiteralsCollection;

void *new(uint32_t size)
{
	return malloc(size);
}

void delete(void *pointer)
{
	free(pointer);
}

static void string_make(VALNEVIAString *self, const wchar16 *text, uint64_t length)
{
	VALNEVIAString made = { malloc((length + 1) * sizeof(wchar16)), length };
	memcpy(made.text, text, length * sizeof(wchar16));
	made.text[length] = 0;
	*self = made;
}

/* The constructor from UTF-16 text. */
VALNEVIAString *ConstructString(VALNEVIAString *self, const wchar16 *text)
{
	uint64_t length = 0;
	while (text[length] != 0)
		length++;
	string_make(self, text, length);
	return self;
}

const wchar16 *GetStringText(VALNEVIAString *self)
{
	return self->text;
}

void DestroyString(VALNEVIAString *self)
{
	free(self->text);
	self->text = NULL;
	self->length = 0;
}

void AssignString(VALNEVIAString *self, VALNEVIAString *other)
{
	wchar16 *old = self->text;
	if (self == other)
		return;
	string_make(self, other->text, other->length);
	free(old);
}

/* The constructor of the 72-byte client: four empty strings and a zero server handle at 68. */
static void *client_make(uint8_t *self)
{
	static const wchar16 empty[1];
	int offset;
	memset(self, 0, 72);
	for (offset = 4; offset <= 52; offset += 16)
		string_make((VALNEVIAString *) (self + offset), empty, 0);
	return self;
}

void *ConstructAsClient(void *self)
{
	return client_make(self);
}

void *ConstructIsClient(void *self)
{
	return client_make(self);
}

void *ConstructRsClient(void *self)
{
	return client_make(self);
}

/* The text of a C++ string, whose text pointer sits in its first slot. */
const char *c_str(const void *self)
{
	const char *text;
	memcpy(&text, self, sizeof text);
	return text;
}

/* A message literal is one string here. */
void DestroyMessageLiteral(VALNEVIAString *self)
{
	DestroyString(self);
}

VALNEVIAString *AssignMessageLiteral(VALNEVIAString *self, VALNEVIAString *other)
{
	AssignString(self, other);
	return self;
}

VALNEVIATextLiteralsCollection *AssignTextLiteralsCollection(VALNEVIATextLiteralsCollection *self, VALNEVIATextLiteralsCollection *other)
{
	VALNEVIAString *items;
	uint64_t i;
	if (self == other)
		return self;
	items = malloc(other->count * sizeof(VALNEVIAString) + 1);
	for (i = 0; i < other->count; i++)
		string_make(&items[i], other->items[i].text, other->items[i].length);
	for (i = 0; i < self->count; i++)
		DestroyString(&self->items[i]);
	free(self->items);
	self->items = items;
	self->count = other->count;
	return self;
}

int32_t InterlockedIncrement(int32_t *addend)
{
	return __atomic_add_fetch(addend, 1, __ATOMIC_SEQ_CST);
}

/* A VARIANT's type, VT_EMPTY being 0, sits in its first two bytes. */
void VariantInit(void *variant)
{
	memset(variant, 0, sizeof(uint16_t));
}

int32_t VariantCopy(void *destination, const void *source)
{
	memmove(destination, source, 16);
	return 0;
}

void _com_issue_error(int32_t hr)
{
	fprintf(stderr, "_com_issue_error: HRESULT 0x%08x\n", (unsigned) hr);
	abort();
}

static uintptr_t pointer_cookie;

__attribute__((constructor)) static void pointer_cookie_make(void)
{
	pointer_cookie = ((uintptr_t) time(NULL) << 16) ^ (uintptr_t) getpid() ^ (uintptr_t) &pointer_cookie;
}

void *_encode_pointer(void *pointer)
{
	return (void *) ((uintptr_t) pointer ^ pointer_cookie);
}

void *_decode_pointer(void *pointer)
{
	return (void *) ((uintptr_t) pointer ^ pointer_cookie);
}

void _cexit(void)
{
	fflush(NULL);
}

/* The domain's unload handler; nothing here unloads the module, so it is kept and never called. */
static void (*domain_unload)(void *, void *);

void AddDomainUnloadHandler(void (*handler)(void *, void *))
{
	domain_unload = handler;
}
