/*
 * Plain stand-in for the native SQL editor library saSqlEdit.dll, which can't be had here.
 * saCreateEditor returns a COM object with the vtable of IsaEditorControl that keeps the editor's
 * state (text, selection, caret, options, connection) and calls the IsaEditorControlEvents
 * callbacks. It draws nothing, opens no dialog and has no database access.
 * Strings are BSTRs in Mono's non-Windows layout: one malloc'd block of a 4-byte length in bytes,
 * the UTF-16 text and a 2-byte NUL, pointed to just past the length.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef WCHAR *BSTR;
typedef int16_t VARIANT_BOOL;
typedef struct
{
  uint32_t d1;
  uint16_t d2, d3;
  uint8_t d4[8];
} GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define DC_NATIVE_ADO 100

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDispatch = {0x00020400, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IsaEditorControl = {0x81E0EB2A, 0x1DC5, 0x4E17, {0xB6, 0x42, 0x5E, 0x11, 0x91, 0x68, 0x97, 0x19}};

/* Any COM object: its first field is the vtable. */
typedef struct
{
  void **vtbl;
} Unknown;

typedef struct
{
  WCHAR *s;
  int n;
} Str;

typedef struct
{
  void **vtbl;
  uint32_t refs;
  Str text, connInfo, currentDB;
  int selStart, selLength, caret, zoom;
  VARIANT_BOOL gutter, rightMargin, wordWrap, topRuler, modified;
  Unknown *events;
  int dcType;
  void *conn;
} Editor;

/* Slots of IsaEditorControlEvents after IUnknown and IDispatch. */
enum { EV_TEXT = 7, EV_CARET = 8, EV_DBCTX = 9 };

static uint32_t AddRefOf(Unknown *p)
{
  return ((uint32_t (*)(Unknown *))p->vtbl[1])(p);
}

static uint32_t ReleaseOf(Unknown *p)
{
  return ((uint32_t (*)(Unknown *))p->vtbl[2])(p);
}

static void Fire(Editor *e, int slot)
{
  if (e->events)
    ((HRESULT (*)(Unknown *))e->events->vtbl[slot])(e->events);
}

static int Clamp(int v, int lo, int hi)
{
  return v < lo ? lo : v > hi ? hi : v;
}

static int BstrLen(BSTR b)
{
  return b ? (int)(((uint32_t *)b)[-1] / sizeof(WCHAR)) : 0;
}

/* Puts s[0..n) in place of d's range [at, at + count). */
static void Splice(Str *d, int at, int count, const WCHAR *s, int n)
{
  int len = d->n - count + n;
  WCHAR *buf = malloc((len + 1) * sizeof(WCHAR));
  memcpy(buf, d->s, at * sizeof(WCHAR));
  memcpy(buf + at, s, n * sizeof(WCHAR));
  memcpy(buf + at + n, d->s + at + count, (d->n - at - count) * sizeof(WCHAR));
  free(d->s);
  d->s = buf;
  d->n = len;
}

static void SetStr(Str *d, BSTR b)
{
  Splice(d, 0, d->n, b, BstrLen(b));
}

static HRESULT OutStr(const WCHAR *s, int n, BSTR *out)
{
  uint32_t *p = malloc(sizeof(uint32_t) + (n + 1) * sizeof(WCHAR));
  p[0] = n * sizeof(WCHAR);
  *out = (BSTR)(p + 1);
  memcpy(*out, s, n * sizeof(WCHAR));
  (*out)[n] = 0;
  return S_OK;
}

/* Releases the intercepted connection; an ODBC handle is only forgotten. */
static void DropConn(Editor *e)
{
  if (e->conn && e->dcType == DC_NATIVE_ADO)
    ReleaseOf(e->conn);
  e->conn = NULL;
}

/* IUnknown */

static HRESULT QueryInterface(Editor *e, const GUID *iid, void **out)
{
  if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IDispatch, sizeof(GUID))
      && memcmp(iid, &IID_IsaEditorControl, sizeof(GUID)))
  {
    *out = NULL;
    return E_NOINTERFACE;
  }
  e->refs++;
  *out = e;
  return S_OK;
}

static uint32_t AddRef(Editor *e)
{
  return ++e->refs;
}

static uint32_t Release(Editor *e)
{
  uint32_t refs = --e->refs;
  if (refs == 0)
  {
    if (e->events)
      ReleaseOf(e->events);
    DropConn(e);
    free(e->text.s);
    free(e->connInfo.s);
    free(e->currentDB.s);
    free(e);
  }
  return refs;
}

/* IDispatch: every slot answers E_NOTIMPL. */

static HRESULT NotImpl(Editor *e)
{
  return E_NOTIMPL;
}

/* IsaEditorControl */

static HRESULT Resized(Editor *e)
{
  fprintf(stderr, "saSqlEdit: Resized\n");
  return S_OK;
}

static HRESULT GetEvents(Editor *e, Unknown **out)
{
  if (e->events)
    AddRefOf(e->events);
  *out = e->events;
  return S_OK;
}

static HRESULT SetEvents(Editor *e, Unknown *events)
{
  if (events)
    AddRefOf(events);
  if (e->events)
    ReleaseOf(e->events);
  e->events = events;
  return S_OK;
}

static HRESULT GetText(Editor *e, BSTR *out)
{
  return OutStr(e->text.s, e->text.n, out);
}

static HRESULT SetText(Editor *e, BSTR txt)
{
  SetStr(&e->text, txt);
  e->selStart = e->selLength = e->caret = 0;
  e->modified = -1;
  Fire(e, EV_TEXT);
  return S_OK;
}

static HRESULT GetSelText(Editor *e, BSTR *out)
{
  return OutStr(e->text.s + e->selStart, e->selLength, out);
}

/* Replaces the selection and leaves the caret after the new text. */
static HRESULT SetSelText(Editor *e, BSTR txt)
{
  Splice(&e->text, e->selStart, e->selLength, txt, BstrLen(txt));
  e->caret = e->selStart += BstrLen(txt);
  e->selLength = 0;
  e->modified = -1;
  Fire(e, EV_TEXT);
  return S_OK;
}

static HRESULT GetSelStart(Editor *e, int *out)
{
  *out = e->selStart;
  return S_OK;
}

static HRESULT SetSelStart(Editor *e, int v)
{
  e->caret = e->selStart = Clamp(v, 0, e->text.n);
  e->selLength = Clamp(e->selLength, 0, e->text.n - e->selStart);
  Fire(e, EV_CARET);
  return S_OK;
}

static HRESULT GetSelLength(Editor *e, int *out)
{
  *out = e->selLength;
  return S_OK;
}

static HRESULT SetSelLength(Editor *e, int v)
{
  e->selLength = Clamp(v, 0, e->text.n - e->selStart);
  return S_OK;
}

#define FLAG(Name, field) \
  static HRESULT Get##Name(Editor *e, VARIANT_BOOL *out) { *out = e->field; return S_OK; } \
  static HRESULT Set##Name(Editor *e, VARIANT_BOOL v) { e->field = v ? -1 : 0; return S_OK; }

FLAG(ShowGutter, gutter)
FLAG(ShowRightMargin, rightMargin)
FLAG(WordWrap, wordWrap)
FLAG(ShowTopRuler, topRuler)
FLAG(Modified, modified)

static HRESULT GetZoom(Editor *e, int *out)
{
  *out = e->zoom;
  return S_OK;
}

static HRESULT SetZoom(Editor *e, int v)
{
  e->zoom = v;
  return S_OK;
}

static HRESULT GetCaretPos(Editor *e, int *out)
{
  *out = e->caret;
  return S_OK;
}

/* Moves the caret and clears the selection. */
static HRESULT SetCaretPos(Editor *e, int v)
{
  e->caret = e->selStart = Clamp(v, 0, e->text.n);
  e->selLength = 0;
  Fire(e, EV_CARET);
  return S_OK;
}

/* The 0-based column and line of a buffer offset. */
static HRESULT StrPosToCaret(Editor *e, int pos, int *xPos, int *line)
{
  int i, lineStart = 0;
  pos = Clamp(pos, 0, e->text.n);
  *line = 0;
  for (i = 0; i < pos; i++)
    if (e->text.s[i] == '\n')
    {
      (*line)++;
      lineStart = i + 1;
    }
  *xPos = pos - lineStart;
  return S_OK;
}

static HRESULT IsCmdEnabled(Editor *e, int cmd, VARIANT_BOOL *out)
{
  *out = -1;
  return S_OK;
}

static HRESULT ExecEditorCommand(Editor *e, int cmd)
{
  fprintf(stderr, "saSqlEdit: ExecEditorCommand %d\n", cmd);
  return S_OK;
}

static HRESULT GetConnectionInfo(Editor *e, BSTR *out)
{
  return OutStr(e->connInfo.s, e->connInfo.n, out);
}

static HRESULT SetConnectionInfo(Editor *e, BSTR v)
{
  SetStr(&e->connInfo, v);
  Fire(e, EV_DBCTX);
  return S_OK;
}

static HRESULT GetCurrentDB(Editor *e, BSTR *out)
{
  return OutStr(e->currentDB.s, e->currentDB.n, out);
}

static HRESULT SetCurrentDB(Editor *e, BSTR v)
{
  SetStr(&e->currentDB, v);
  Fire(e, EV_DBCTX);
  return S_OK;
}

/* AllDatabases, CurrentUser and CurrentSession need database access: always empty. */
static HRESULT GetEmpty(Editor *e, BSTR *out)
{
  return OutStr(NULL, 0, out);
}

/* Keeps the connection; a zero one drops the connection held for that driver class. */
static HRESULT InterceptConnection(Editor *e, int dbType, int dcType, void *conn, VARIANT_BOOL *out)
{
  if (conn && dcType == DC_NATIVE_ADO)
    AddRefOf(conn);
  if (conn || e->dcType == dcType)
    DropConn(e);
  if (conn)
  {
    e->conn = conn;
    e->dcType = dcType;
  }
  Fire(e, EV_DBCTX);
  *out = -1;
  return S_OK;
}

static HRESULT ExecuteCommand(Editor *e, int cmd)
{
  fprintf(stderr, "saSqlEdit: ExecuteCommand %d\n", cmd);
  return S_OK;
}

static void *vtbl[] =
{
  QueryInterface, AddRef, Release,
  NotImpl, NotImpl, NotImpl, NotImpl,
  Resized, GetEvents, SetEvents,
  GetText, SetText, GetSelText, SetSelText,
  GetSelStart, SetSelStart, GetSelLength, SetSelLength,
  GetShowGutter, SetShowGutter, GetShowRightMargin, SetShowRightMargin,
  GetWordWrap, SetWordWrap, GetShowTopRuler, SetShowTopRuler,
  GetZoom, SetZoom, GetModified, SetModified, GetCaretPos, SetCaretPos,
  StrPosToCaret, IsCmdEnabled, ExecEditorCommand,
  GetConnectionInfo, SetConnectionInfo, GetCurrentDB, SetCurrentDB,
  GetEmpty, GetEmpty, GetEmpty,
  InterceptConnection, IsCmdEnabled, ExecuteCommand
};

/* Creates an editor for the window; the caller holds its one reference. */
void *saCreateEditor(void *wnd)
{
  Editor *e = calloc(1, sizeof(Editor));
  e->vtbl = vtbl;
  e->refs = 1;
  e->zoom = 100;
  return e;
}
