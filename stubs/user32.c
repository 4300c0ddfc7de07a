/* Stand-in for Windows' user32, for Mono on Linux: the four functions that
   Renberio.Windows.Forms.RichTextBox imports. Each hands its call on, through Mono's
   embedding API, to the managed class User32Stub.User32 in User32Stub.dll beside this
   library, which does the work on the control that owns the window handle. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/object.h>

static MonoClass *user32;

static int call(const char *name, int argc, void **args)
{
    if (!user32) {
        Dl_info self;
        char path[4096];
        dladdr((void *)call, &self);
        strcpy(path, self.dli_fname);
        strcpy(strrchr(path, '/') + 1, "User32Stub.dll");
        MonoAssembly *assembly = mono_domain_assembly_open(mono_domain_get(), path);
        user32 = mono_class_from_name(mono_assembly_get_image(assembly), "User32Stub", "User32");
    }
    MonoMethod *method = mono_class_get_method_from_name(user32, name, argc);
    return *(int *)mono_object_unbox(mono_runtime_invoke(method, NULL, args, NULL));
}

intptr_t SendMessageA(void *hWnd, int msg, int wParam, void *lParam)
{
    void *args[] = { &hWnd, &msg, &wParam, &lParam };
    return call("SendMessage", 4, args);
}

int GetScrollInfo(void *hWnd, int bar, void *info)
{
    void *args[] = { &hWnd, &bar, &info };
    return call("GetScrollInfo", 3, args);
}

int GetScrollRange(void *hWnd, int bar, int *min, int *max)
{
    void *args[] = { &hWnd, &bar, &min, &max };
    return call("GetScrollRange", 4, args);
}

/* Mono has no lock on window updates, so this succeeds at once. */
int LockWindowUpdate(void *hWnd)
{
    return 1;
}
