/*
 * Stand-in for Windows' user32 (built as libuser32.so beside Wincito.exe), so that Wincito runs under
 * Mono on X11. It is not Windows' code: it holds only the four functions that KeyboardHook
 * (src/DefaultNamespace/Wincito.cs) P/Invokes, and does their work with X. The global low-level
 * keyboard hook watches every key with the RECORD extension (libXtst) on a worker thread and hands
 * each press and release, with its Windows virtual-key code, to the hook procedure on the thread of
 * the program's first form, as Windows calls it on the thread that installed the hook.
 * A key can't be swallowed under X: what the procedure returns is ignored, and the key still reaches
 * the focused window.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <X11/extensions/record.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/debug-helpers.h>
#include <mono/metadata/threads.h>

#define HC_ACTION 0
#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define WM_SYSKEYDOWN 0x104
#define QUEUE 64

typedef struct { int vkCode, scanCode, flags, time, dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef int (*HOOKPROC)(int code, int wparam, KBDLLHOOKSTRUCT *lparam);

static HOOKPROC proc;
static Display *control, *state;
static XRecordContext context;
static int vk_of_keycode[256];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct event { int wparam; KBDLLHOOKSTRUCT key; } queue[QUEUE];
static int queued, alt, ctrl;
static uint32_t invoker;
static MonoDomain *domain;

static int vk_of_keysym(KeySym sym)
{
	static const struct { KeySym sym; int vk; } named[] = {
		{XK_BackSpace, 8}, {XK_Tab, 9}, {XK_Return, 13}, {XK_Pause, 19}, {XK_Caps_Lock, 20},
		{XK_Escape, 27}, {XK_space, 32}, {XK_Prior, 33}, {XK_Next, 34}, {XK_End, 35}, {XK_Home, 36},
		{XK_Left, 37}, {XK_Up, 38}, {XK_Right, 39}, {XK_Down, 40}, {XK_Insert, 45}, {XK_Delete, 46},
		{XK_Scroll_Lock, 145}, {XK_Shift_L, 160}, {XK_Shift_R, 161}, {XK_Control_L, 162},
		{XK_Control_R, 163}, {XK_Alt_L, 164}, {XK_Alt_R, 165}, {XK_ISO_Level3_Shift, 165}};
	if (sym >= XK_a && sym <= XK_z)
		return 'A' + (sym - XK_a);
	if ((sym >= XK_A && sym <= XK_Z) || (sym >= XK_0 && sym <= XK_9))
		return sym;
	if (sym >= XK_F1 && sym <= XK_F12)
		return 112 + (sym - XK_F1);
	for (unsigned i = 0; i < sizeof named / sizeof named[0]; i++)
		if (named[i].sym == sym)
			return named[i].vk;
	return 0;
}

static MonoMethod *method(MonoImage *image, const char *name)
{
	MonoMethodDesc *desc = mono_method_desc_new(name, 1);
	MonoMethod *found = mono_method_desc_search_in_image(desc, image);
	mono_method_desc_free(desc);
	return found;
}

/* Runs on the form's thread, through Control.BeginInvoke: calls the procedure for the queued keys. */
static void dispatch(void)
{
	struct event events[QUEUE];
	int count;
	pthread_mutex_lock(&lock);
	memcpy(events, queue, (count = queued) * sizeof events[0]);
	queued = 0;
	pthread_mutex_unlock(&lock);
	for (int i = 0; i < count && proc; i++)
		proc(HC_ACTION, events[i].wparam, &events[i].key);
}

/* Application.OpenForms[0].BeginInvoke(new MethodInvoker(dispatch)); false when there is no form. */
static int post(void)
{
	MonoImage *forms = mono_image_loaded("System.Windows.Forms");
	MonoObject *exception = NULL, *open, *form;
	int first = 0;
	void *args[2] = {&first};
	if (!forms)
		return 0;
	if (!invoker) {
		void *function = dispatch;
		MonoClass *type = mono_class_from_name(forms, "System.Windows.Forms", "MethodInvoker");
		args[0] = &function;
		args[1] = mono_type_get_object(mono_domain_get(), mono_class_get_type(type));
		invoker = mono_gchandle_new(mono_runtime_invoke(method(mono_get_corlib(),
			"System.Runtime.InteropServices.Marshal:GetDelegateForFunctionPointer(intptr,System.Type)"),
			NULL, args, NULL), 0);
		args[0] = &first;
	}
	open = mono_runtime_invoke(method(forms, "System.Windows.Forms.Application:get_OpenForms()"),
		NULL, NULL, NULL);
	form = mono_runtime_invoke(method(forms, "System.Windows.Forms.FormCollection:get_Item(int)"),
		open, args, &exception);
	if (exception || !form)
		return 0;
	args[0] = mono_gchandle_get_target(invoker);
	mono_runtime_invoke(method(forms, "System.Windows.Forms.Control:BeginInvoke(System.Delegate)"),
		form, args, &exception);
	return exception == NULL;
}

/* A thread of its own, attached to Mono for post() alone: a thread attached for good and waiting in X
 * would keep Mono from suspending it, and so hang its garbage collector and its exit. */
static void *poster(void *unused)
{
	MonoThread *thread = mono_thread_attach(domain);
	if (!post()) {
		pthread_mutex_lock(&lock);
		queued = 0;
		pthread_mutex_unlock(&lock);
	}
	mono_thread_detach(thread);
	return NULL;
}

static void record(XPointer unused, XRecordInterceptData *data)
{
	if (data->category == XRecordFromServer && proc) {
		int keycode = data->data[1], posted = 1, vk = vk_of_keycode[keycode];
		int down = (data->data[0] & 0x7f) == KeyPress, is_alt = vk == 164 || vk == 165;
		/* As on Windows, Alt and the keys pressed while it is held come as WM_SYSKEY*, unless Ctrl is down. */
		int sys = (alt || is_alt) && !ctrl;
		pthread_t thread;
		alt = is_alt ? down : alt;
		ctrl = vk == 162 || vk == 163 ? down : ctrl;
		pthread_mutex_lock(&lock);
		if (queued < QUEUE) {
			queue[queued].wparam = (down ? WM_KEYDOWN : WM_KEYUP) + (sys ? WM_SYSKEYDOWN - WM_KEYDOWN : 0);
			queue[queued].key = (KBDLLHOOKSTRUCT) {vk, keycode, 0, data->server_time, 0};
			posted = queued++ > 0;
		}
		pthread_mutex_unlock(&lock);
		if (!posted && !pthread_create(&thread, NULL, poster, NULL))
			pthread_join(thread, NULL);
	}
	XRecordFreeData(data);
}

static void *watch(void *unused)
{
	XRecordEnableContext(XOpenDisplay(NULL), context, record, NULL);
	return NULL;
}

int SetWindowsHookExA(int idHook, HOOKPROC lpfn, int hmod, int dwThreadId)
{
	if (!control) {
		XRecordClientSpec clients = XRecordAllClients;
		XRecordRange *range;
		pthread_t thread;
		if (!(control = XOpenDisplay(NULL)) || !(range = XRecordAllocRange()))
			return 0;
		range->device_events.first = KeyPress;
		range->device_events.last = KeyRelease;
		context = XRecordCreateContext(control, 0, &clients, 1, &range, 1);
		XFree(range);
		XSync(control, False);
		for (int keycode = 8; keycode < 256; keycode++)
			vk_of_keycode[keycode] = vk_of_keysym(XkbKeycodeToKeysym(control, keycode, 0, 0));
		if (!context || pthread_create(&thread, NULL, watch, NULL))
			return 0;
		pthread_detach(thread);
	}
	domain = mono_domain_get();
	proc = lpfn;
	return 1;
}

int CallNextHookEx(int hHook, int ncode, int wParam, KBDLLHOOKSTRUCT *lParam)
{
	return 0;
}

int UnhookWindowsHookEx(int hHook)
{
	proc = NULL;
	return 1;
}

/* The high bit is set while a key of that virtual-key code is down. */
short GetKeyState(int vk)
{
	char keys[32];
	if (!state && !(state = XOpenDisplay(NULL)))
		return 0;
	XQueryKeymap(state, keys);
	for (int keycode = 8; keycode < 256; keycode++)
		if (vk_of_keycode[keycode] == vk && (keys[keycode / 8] & (1 << (keycode % 8))))
			return (short) 0x8000;
	return 0;
}
