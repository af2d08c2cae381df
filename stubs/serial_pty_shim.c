/* Part of the serial device stand-in (stubs/serial_device.py), loaded into the program's Mono process.
 *
 * Mono's SerialPort sets the RTS and DTR lines when it opens a port (TIOCMGET/TIOCMSET in
 * libMonoPosixHelper's set_signal), and a pty has no modem lines, so opening the stand-in's pty
 * fails with "Inappropriate ioctl for device". This shim answers those modem-line ioctls on a
 * terminal that has no modem lines as a connected cable would (all lines up, setting them
 * succeeds); every other ioctl goes to the kernel unchanged.
 *
 * Two ways in (serial_device.py compiles it with gcc and prints its path as "SHIM <path>"):
 *   LD_PRELOAD=<path> mono bin/Debug/net48/Torrador.DeviceManager.exe    (the program, by hand)
 *   dlopen(<path>) then torrador_shim_patch()   (an already running process, e.g. the test host:
 *       points libMonoPosixHelper's ioctl import at the shim)
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <elf.h>
#include <errno.h>
#include <link.h>
#include <stdarg.h>
#include <stdint.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/mman.h>
#include <sys/syscall.h>
#include <unistd.h>

static int shim_ioctl(int fd, unsigned long request, void *arg)
{
    long result = syscall(SYS_ioctl, fd, request, arg);
    int modem = request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC;
    if (result == -1 && errno == ENOTTY && modem && isatty(fd)) {
        if (request == TIOCMGET) {
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        }
        return 0;
    }
    return (int)result;
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    return shim_ioctl(fd, request, arg);
}

static int patch_object(struct dl_phdr_info *info, size_t size, void *done)
{
    (void)size;
    if (strstr(info->dlpi_name, "libMonoPosixHelper") == NULL) {
        return 0;
    }

    ElfW(Addr) base = info->dlpi_addr;
    ElfW(Dyn) *dyn = NULL;
    for (int i = 0; i < info->dlpi_phnum; i++) {
        if (info->dlpi_phdr[i].p_type == PT_DYNAMIC) {
            dyn = (ElfW(Dyn) *)(base + info->dlpi_phdr[i].p_vaddr);
        }
    }

    ElfW(Addr) tables[2] = {0, 0}, sizes[2] = {0, 0}, symtab = 0, strtab = 0;
    for (; dyn != NULL && dyn->d_tag != DT_NULL; dyn++) {
        switch (dyn->d_tag) {
        case DT_JMPREL: tables[0] = dyn->d_un.d_ptr; break;
        case DT_PLTRELSZ: sizes[0] = dyn->d_un.d_val; break;
        case DT_RELA: tables[1] = dyn->d_un.d_ptr; break;
        case DT_RELASZ: sizes[1] = dyn->d_un.d_val; break;
        case DT_SYMTAB: symtab = dyn->d_un.d_ptr; break;
        case DT_STRTAB: strtab = dyn->d_un.d_ptr; break;
        }
    }
    /* glibc relocates these addresses in place; elsewhere they are offsets from the base. */
    ElfW(Addr) fix = symtab < base ? base : 0;
    ElfW(Sym) *symbols = (ElfW(Sym) *)(symtab + fix);
    const char *names = (const char *)(strtab + fix);

    long page = sysconf(_SC_PAGESIZE);
    for (int t = 0; t < 2; t++) {
        ElfW(Rela) *rela = (ElfW(Rela) *)(tables[t] + fix);
        for (size_t i = 0; tables[t] != 0 && i < sizes[t] / sizeof(ElfW(Rela)); i++) {
            if (strcmp(names + symbols[ELF64_R_SYM(rela[i].r_info)].st_name, "ioctl") == 0) {
                void **slot = (void **)(base + rela[i].r_offset);
                void *start = (void *)((uintptr_t)slot & ~(uintptr_t)(page - 1));
                mprotect(start, page, PROT_READ | PROT_WRITE);
                *slot = (void *)shim_ioctl;
                *(int *)done = 1;
            }
        }
    }
    return 1;
}

/* Returns 1 when libMonoPosixHelper now calls the shim for its ioctls. */
int torrador_shim_patch(void)
{
    int done = 0;
    if (dlopen("libMonoPosixHelper.so", RTLD_NOW) != NULL) {
        dl_iterate_phdr(patch_object, &done);
    }
    return done;
}
