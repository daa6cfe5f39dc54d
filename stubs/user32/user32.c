/*
 * Sustituto de user32.dll de Windows para Mono en Linux: libuser32.so junto a ZaldeRix.exe.
 * Solo las funciones que llama src/. No dibuja ningún menú y nada cruza entre procesos.
 */
#include <stdint.h>

static char menu_sistema;

void *GetSystemMenu(void *hWnd, int bRevert)
{
    return &menu_sistema;
}

int AppendMenu(void *hMenu, int uFlags, int uIDNewItem, const char *lpNewItem)
{
    return 1;
}

/* El mismo id (0xC000-0xFFFF) para el mismo nombre en todos los procesos: FNV-1a del nombre. */
int RegisterWindowMessage(const char *message)
{
    uint32_t hash = 2166136261u;
    for (; *message; message++)
        hash = (hash ^ (unsigned char)*message) * 16777619u;
    return 0xC000 + (int)(hash % 0x4000);
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    return 1;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 1;
}

int SetForegroundWindow(void *hWnd)
{
    return 1;
}
