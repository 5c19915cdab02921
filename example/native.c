/* Native side of the example: keeps the managed callback and calls it later. */
#include <stdint.h>

typedef intptr_t (*callback_t)(const char *text, uint64_t number);

static callback_t stored;

void example_attach(callback_t callback) { stored = callback; }

intptr_t example_call(const char *text, uint64_t number) { return stored(text, number); }
