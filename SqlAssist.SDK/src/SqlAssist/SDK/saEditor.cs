/*
 * Hosts a native SQL editor inside a Windows Forms Panel and drives it through COM interop. When
 * the panel's window handle is created, saEditor finds the saCreateEditor export in one of the
 * native libraries and passes it the panel's handle. It wraps the returned IUnknown as
 * IsaEditorControl and registers itself as the IsaEditorControlEvents sink, so native
 * notifications surface as the TextChanged, PosChanged and DBContextChanged events. The properties
 * and command methods forward to that single pEditor reference and fall back to an empty, zero or
 * false result while it is null: before the handle exists, or after Dispose. The enums supply the
 * command, database and driver codes sent across the interface.
 */
using System;
using System.Drawing;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SqlAssist.SDK
{
  /// <summary>
  /// IUnknown-based COM interface for one document; COM callers bind by slot, so its method order
  /// and GUID must stay as declared.
  /// </summary>
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("45B7F18F-DEC3-46CF-BBE7-70D660FF2015")]
  public interface IsaDocument
  {
    string GetFileName();
    string GetCaption();
    IntPtr GetHandle();
    bool GetSaved();

    void SetText(string text);
    string GetText();

    string GetName();
    void SetName(string name);

    void Activate();
    void Save();
    void Close();
  }

  /// <summary>
  /// Collection of IsaDocument objects: GetCount and GetItem give indexed access, while
  /// OpenDocument and NewDocument each return a document interface.
  /// </summary>
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("00AA5B7A-6325-4A0F-BB54-4B18A7625ADC")]
  public interface IsaDocuments
  {
    IsaDocument OpenDocument(string FileName);
    IsaDocument NewDocument();
    int GetCount();
    IsaDocument GetItem(int index);
  }

    /// <summary>
    /// Codes for IsCommandEnabled and ExecuteCommand, passed to the native editor as plain numbers.
    /// They must match what the native side expects, they have gaps, and CMD_BASE and CMD_ASSIST
    /// share 60894.
    /// </summary>
    public enum saCommands
    {
        CMD_BASE = 60894,
        CMD_ASSIST = 60894,
        CMD_REFERENCE = 60895,
        CMD_STRUCTURE = 60896,
        CMD_SYNCHECK = 60897,
        CMD_OPTIONS = 60898,
        CMD_SUSPEND = 60899,
        CMD_CONNECT = 60900,
        CMD_REFRESH_CACHE = 60901,
        CMD_MENU_UPDATE = 60902,
        CMD_SHOWDDL = 60903,
        CMD_SPELL = 60905,
        CMD_SPELL_ACTIVATE = 60906,
        CMD_SPELL_CHECK = 60907,
        CMD_SPELL_CHECKWORD = 60908,
        CMD_SPELL_SUGGEST = 60909,
        CMD_SPELL_SYNONYM = 60910,
        CMD_SPELL_REAL = 60911,
        CMD_SPELL_LANG = 60912,
        CMD_SPELL_WORD = 60913,
        CMD_FORMAT = 60914,
        CMD_FORMAT_CODE = 60915,
        CMD_FORMAT_STYLE = 60916,
        CMD_FORMAT_DLG = 60917,
        CMD_BRACKET_JUMP = 60919,
        CMD_CLOSE_ALL = 60920,
        CMD_TABLEDATA = 60921,
        CMD_EXECUTE = 60922,
        CMD_BIRDVIEW = 60923,
        CMD_COMMENT = 60924,
        CMD_COMMENT_1 = 60925,
        CMD_COMMENT_2 = 60926,
        CMD_UNCOMMENT = 60929,
        CMD_COPYSQL = 60931,
        CMD_COPYSQL_FORM = 60932,
        CMD_STAT = 60934,
        CMD_STAT_ACTIVATE = 60935,
        CMD_STAT_RESET = 60936,
        CMD_STAT_USER = 60938,
        CMD_STAT_SA = 60939,
        CMD_STAT_USER2 = 60940,
        CMD_STAT_SA2 = 60941,
        CMD_STAT_SPEED = 60942,
        CMD_STAT_SPEED2 = 60943,
        CMD_EXPORTDATA = 60946,
        CMD_SELSTATEMENT = 60947,
        CMD_SCRIPTDATA = 60948,
        CMD_EXECUTE_ON = 60949,
        CMD_FILEDIFF = 60951,
        CMD_PINSTATE = 60952,
        CMD_QUERY_STATE = 60953,
        CMD_SYN = 60954,
        CMD_SYN_CHECKBG = 60955,
        CMD_SYN_AUTO = 60956,
        /// <summary>
        /// Each CMD_SYN_AUTO_ value is CMD_SYN_AUTO plus n × 65536, with n running from 1 to 6; for
        /// example 126492 = 60956 + 65536 and 454172 = 60956 + 6 × 65536. The low 16 bits therefore
        /// equal CMD_SYN_AUTO, and the upper bits pick the variant.
        /// </summary>
        CMD_SYN_AUTO_OFF = 126492,
        CMD_SYN_AUTO_3SEC = 192028,
        CMD_SYN_AUTO_5SEC = 257564,
        CMD_SYN_AUTO_7SEC = 323100,
        CMD_SYN_AUTO_9SEC = 388636,
        CMD_SYN_AUTO_QP = 454172,
        CMD_SYN_BAR = 60957,
        CMD_SNIPS = 60960,
        CMD_SNIPS_FORM = 60961,
        CMD_SNIPS_ADD = 60962,
        CMD_SNIPS_INS = 60963,
        CMD_BOOKMARKS = 60964,
        CMD_BM_ADD = 60965,
        CMD_BM_JUMP = 60967,
        CMD_BM_CLEAR = 60968,
        CMD_BM_FREEIDX = 60969,
        CMD_REFACTORING = 60974,
        CMD_RF_QUAL_NAMES = 60975,
        CMD_EXTRACT_VIEW = 60976,
        CMD_EXTRACT_PROC = 60977,
        CMD_RENAME_LOCVAR = 60978,
        CMD_RENAME_OBJ = 60979,
        CMD_RENAME_SCHEMA = 60980,
        CMD_RENAME_COLUMN = 60981,
        CMD_RENAME_PROC_PAR = 60982,
        CMD_SHOW_DEPENDENCIES = 60983,
        CMD_OBJREFERENCES = 60989,
        CMD_SEARCH = 60984,
        CMD_SEARCH_CODE = 60985,
        CMD_SEARCH_CODE_MS = 60986,
        CMD_SEARCH_DATA_MS = 60987,
        CMD_TESTDATAGEN = 60994,
        CMD_UNITTESTS = 60995,
        CMD_SCHEDULE = 60996,
        CMD_EXECPLAN = 60997,
        CMD_CUSTOM = 60998,
        CMD_DBLOAD = 60999,
        CMD_SCHEDULETASKS = 61000,
        CMD_ADD_COLUMN = 61004,
        CMD_DEL_COLUMN = 61005,
        CMD_ADD_PROC_PAR = 61006,
        CMD_DEL_PROC_PAR = 61007,
        CMD_DROP_OBJ = 61008,
        CMD_SOURCE_CTRL = 61014,
        CMD_SCS_BROWSER = 61015,
        CMD_SCS_GETLATEST = 61016,
        CMD_SCS_OPENVER = 61017,
        CMD_SCS_VIEWHIST = 61018,
        CMD_SCS_COMMIT = 61019,
        CMD_SCS_DIFF = 61020,
        CMD_SCS_MERGE = 61021,
        CMD_SCS_DELETE = 61022,
        CMD_SCS_UPD_WS_DB = 61023,
        CMD_SCS_UPD_DB_REPO = 61024,
        CMD_SCS_UPD_REPO_DB = 61025,
        CMD_SCS_SCHEDULE = 61026,
        CMD_SCS_CMP_DB_REPO = 61027,
        CMD_SCS_CMP_DB_WS = 61028,
        CMD_SCS_UPD_DB_WS = 61029,
        CMD_EXECGROUP = 61034,
        CMD_SCRIPT_DDL = 61035,
        CMD_EXECHIST = 61036,
        CMD_CRUD = 61037,
        CMD_COUNTROWS = 61038,
        CMD_TRG_OPTIONS = 61039,
        CMD_TRG_ABOUT = 61040,
        CMD_CANCELEXEC = 61043,
        CMD_IMPEXP = 61044,
        CMD_IMPORT_EXCEL = 61045,
        CMD_IMPORT_XML = 61046,
        CMD_EXPORT_XML = 61047,
        CMD_TRANSFER_DATA = 61048,
        CMD_KILLSESSION = 61049,
        CMD_SESSIONMONITOR = 61050,
        CMD_TASKMANAGER = 61051,
        CMD_TABMANAGER = 61052,
        CMD_TASKLIST_GROUP = 61054,
        CMD_TASKLIST = 61055,
        CMD_TASKLIST_OPT = 61056,
        CMD_TASKLIST_UPD = 61057,
        CMD_TASKLIST_STOP = 61058,
        CMD_TASKLIST_CLEAR = 61059,
        CMD_TASKLIST_REFRESH = 61060,
        CMD_CONTEXTPAN = 61064,
        CMD_FILEHISTORY = 61065,
        CMD_RECENTDOC = 61066,
        CMD_INTELSEARCH = 61067,
        CMD_UPDATECODEREPO = 61068,
        CMD_COMPARE_DATA = 61069,
        CMD_COMPARE_SCHEMA = 61070,
        CMD_COMPARE_JOBS = 61071,
        CMD_CODEVISUAL = 61072,
        CMD_DIAGRAM = 61073,
        CMD_EXECUTE_CURRENT = 61079,
        CMD_DB_EXPLORER = 61080,
        CMD_VISDBDOC = 61081,
        CMD_BRACKET_SEL = 61085
    }

  /// <summary>
  /// ComImport makes the runtime bind to the object that saCreateEditor returns rather than
  /// generate an implementation. COM calls go by vtable slot in declaration order, so inserting,
  /// removing or reordering methods would reach the wrong native entry. The GUID must match the
  /// native interface for the cast in CreateHandle to succeed.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [Guid("81E0EB2A-1DC5-4E17-B642-5E1191689719")]
  public interface IsaEditorControl
  {
    /// <summary>
    /// Called by OnClientSizeChanged each time the panel's client size changes.
    /// </summary>
    void Resized();
    IsaEditorControlEvents GetEvents();
    /// <summary>
    /// saEditor passes itself here right after wrapping the native editor.
    /// </summary>
    void SetEvents(IsaEditorControlEvents Value);

    string GetText();
    void SetText(string txt);

    string GetSelText();
    void SetSelText(string Value);

    int GetSelStart();
    void SetSelStart(int Value);

    int GetSelLength();
    void SetSelLength(int Value);

    bool GetShowGutter();
    void SetShowGutter(bool Value);

    bool GetShowRightMargin();
    void SetShowRightMargin(bool Value);

    bool GetWordWrap();
    void SetWordWrap(bool Value);

    bool GetShowTopRuler();
    void SetShowTopRuler(bool Value);

    int GetZoom();
    void SetZoom(int Value);

    bool GetModified();
    void SetModified(bool Value);

    int GetCaretPos();
    void SetCaretPos(int Value);

    void StrPosToCaret(int BufPos, ref int XPos, ref int Line);

    bool IsEditorCmdEnabled(saEditorCommands cmd);
    void ExecEditorCommand(saEditorCommands cmd);

    string GetConnectionInfo();
    void SetConnectionInfo(string Value);

    string GetCurrentDB();
    void SetCurrentDB(string Value);

    string GetAllDatabases();
    string GetCurrentUser();
    string GetCurrentSession();

    /// <summary>
    /// pConn is read according to dcType. saEditor sends an ODBC handle with dcOdbc, IntPtr.Zero to
    /// reset, and a DbManager IUnknown with dcNativeADO.
    /// </summary>
    bool InterceptConnection(TDbType dbType, TDcType dcType, IntPtr pConn);
    
    bool IsCommandEnabled(saCommands cmd);
    void ExecuteCommand(saCommands cmd);
  }

  /// <summary>
  /// Implemented by saEditor and handed to the native editor through SetEvents. It lacks ComImport
  /// because a managed object is exposed to native code here, and its method order defines the
  /// slots that native code calls.
  /// </summary>
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [Guid("7D47B859-3235-44D6-BAFB-657A56A2CF7A")]
  public interface IsaEditorControlEvents
  {
    void OnTextChanged();
    void OnCaretPosChanged();
    void OnDbCtxChanged();
  }

    /// <summary>
    /// Database kind passed to InterceptConnection; values count up from 0 in declaration order, so
    /// inserting a member mid-list would renumber every later one.
    /// </summary>
    public enum TDbType  /* Database instance class */
    {
        dbOracle = 0,
        dbSqlServer,
        dbMySql,
        dbDB2,
        dbSybASE,
        dbSybASA,
        dbAccess,
        dbPostgre,
        dbRedshift,
        dbSqlite,
        dbNetezza,
        dbTeradata,
        dbGreenplum
    }

  /// <summary>
  /// dcNativeADO sits apart at 100, outside the 0–4 run of the other driver codes.
  /// </summary>
  public enum TDcType        /* Driver class of the run-time database adapter - low level access to database. */
  {
    dcOdbc = 0,              /* ODBC */
    dcOci,                   /* Oracle OCI */
    dcAdoNet,                /* ADO.NET driver */
    dcMySql,                 /* MySQL native library */
    dcPgLib,                 /* Postgre native library */
    /// <summary>
    /// SetConnection sends this value when it passes a managed DbManager instead of a raw driver
    /// handle.
    /// </summary>
    dcNativeADO = 100        /* Intercept existing connection (connection, adapter). */
  }

    /// <summary>
    /// Codes for IsEditorCmdEnabled and ExecEditorCommand. The caret movement block repeats at
    /// fixed offsets: adding 100 gives the selecting form and adding 200 the column-selecting form,
    /// for example smLeft 1, smSelLeft 101 and smColSelLeft 201.
    /// </summary>
    public enum saEditorCommands
    {
        smNone = 0,
        smLeft = 1,
        smRight = 2,
        smUp = 3,
        smDown = 4,
        smWordLeft = 5,
        smWordRight = 6,
        smLineStart = 7,
        smLineEnd = 8,
        smPageUp = 9,
        smPageDown = 10,
        smPageLeft = 11,
        smPageRight = 12,
        smPageTop = 13,
        smPageBottom = 14,
        smEditorTop = 15,
        smEditorBottom = 16,
        smGotoXY = 17,
        smFirstLetter = 18,
        smLastLetter = 19,
        smLeftUp = 20,
        smSelection = 100,
        smSelLeft = 101,
        smSelRight = 102,
        smSelUp = 103,
        smSelDown = 104,
        smSelWordLeft = 105,
        smSelWordRight = 106,
        smSelLineStart = 107,
        smSelLineEnd = 108,
        smSelPageUp = 109,
        smSelPageDown = 110,
        smSelPageLeft = 111,
        smSelPageRight = 112,
        smSelPageTop = 113,
        smSelPageBottom = 114,
        smSelEditorTop = 115,
        smSelEditorBottom = 116,
        smSelGotoXY = 117,
        smSelFirstLetter = 118,
        smSelLastLetter = 119,
        smSelLeftUp = 120,
        smColSelection = 200,
        smColSelLeft = 201,
        smColSelRight = 202,
        smColSelUp = 203,
        smColSelDown = 204,
        smColSelWordLeft = 205,
        smColSelWordRight = 206,
        smColSelLineStart = 207,
        smColSelLineEnd = 208,
        smColSelPageUp = 209,
        smColSelPageDown = 210,
        smColSelPageLeft = 211,
        smColSelPageRight = 212,
        smColSelPageTop = 213,
        smColSelPageBottom = 214,
        smColSelEditorTop = 215,
        smColSelEditorBottom = 216,
        smColSelGotoXY = 217,
        smColFirstLetter = 218,
        smColLastLetter = 219,
        smColLeftUp = 220,
        smCopy = 301,
        smCut = 302,
        smPaste = 303,
        smUndo = 304,
        smRedo = 305,
        smSelectAll = 306,
        smClearSelection = 307,
        smCopyAsRTF = 308,
        smScrollUp = 311,
        smScrollDown = 312,
        smScrollLeft = 313,
        smScrollRight = 314,
        smScrollPageUp = 315,
        smScrollPageDown = 316,
        smScrollPageLeft = 317,
        smScrollPageRight = 318,
        smScrollAbsUp = 319,
        smScrollAbsDown = 320,
        smScrollAbsLeft = 321,
        smScrollAbsRight = 322,
        smDeleteLastChar = 331,
        smDeleteChar = 332,
        smDeleteWord = 333,
        smDeleteLastWord = 334,
        smDeleteBOL = 335,
        smDeleteEOL = 336,
        smDeleteLine = 337,
        smClearAll = 338,
        smLineBreak = 339,
        smInsertLine = 340,
        smChar = 341,
        smString = 342,
        smLineBreakSoft = 343,
        smBlockIndent = 350,
        smBlockUnindent = 351,
        smTab = 352,
        smTabChar = 353,
        smUpperCase = 360,
        smLowerCase = 361,
        smToggleCase = 362,
        smTitleCase = 363,
        smUpperCaseBlock = 365,
        smLowerCaseBlock = 366,
        smToggleCaseBlock = 367,
        smTitleCaseBlock = 368,
        smInsertMode = 371,
        smOverwriteMode = 372,
        smToggleMode = 373,
        smNormalSelect = 374,
        smColumnSelect = 375,
        smLineSelect = 376,
        smMarkSelStart = 377,
        smMarkSelEnd = 378,
        smResetSelection = 379,
        /// <summary>
        /// Bookmarks are numbered by digit: smGotoBookmark0 + n targets bookmark n and
        /// smSetBookmark0 + n sets it, so bookmark 4 uses 405 and 415.
        /// </summary>
        smGotoBookmark0 = 401,
        smGotoBookmark1 = 402,
        smGotoBookmark2 = 403,
        smGotoBookmark3 = 404,
        smGotoBookmark4 = 405,
        smGotoBookmark5 = 406,
        smGotoBookmark6 = 407,
        smGotoBookmark7 = 408,
        smGotoBookmark8 = 409,
        smGotoBookmark9 = 410,
        smSetBookmark0 = 411,
        smSetBookmark1 = 412,
        smSetBookmark2 = 413,
        smSetBookmark3 = 414,
        smSetBookmark4 = 415,
        smSetBookmark5 = 416,
        smSetBookmark6 = 417,
        smSetBookmark7 = 418,
        smSetBookmark8 = 419,
        smSetBookmark9 = 420,
        smDropMarker = 430,
        smCollectMarker = 431,
        smSwapMarker = 432,
        smChangeRangeSide = 433,
        smToggleCollapse = 520,
        smCollapse = 521,
        smExpand = 522,
        smFullCollapse = 523,
        smFullExpand = 524,
        smCollapseSelection = 525,
        smToggleCollapseNearest = 526,
        smInSelCollapse = 527,
        smInSelExpand = 528,
        smToggleNonPrinted = 530,
        smToggleWordWrap = 531,
        smToggleFolding = 532,
        smToggleLineNumbersVisible = 533,
        smIncrementalSearch = 550,
        smCommentLines = 560,
        smUncommentLines = 561,
        smSortAscending = 562,
        smSortDescending = 563,
        smGotoLine = 564,
        smAlignTokens = 565,
        smMoveLinesUp = 566,
        smMoveLinesDown = 567,
        smDuplicateLine = 568,
        smMacroRecStart = 570,
        smMacroRecStop = 571,
        smMacroRecCancel = 572,
        smMacroPlay = 573,
        smFindDialog = 600,
        smFindNext = 601,
        smFindPrev = 602,
        smFindAll = 603,
        smFindFirst = 604,
        smFindLast = 605,
        smSearchAgain = 606,
        smFindCurrentWordNext = 607,
        smFindCurrentWordPrior = 608,
        smReplaceDialog = 610,
        smReplaceNext = 611,
        smReplacePrev = 612,
        smReplaceAll = 613,
        smReplaceFirst = 614,
        smReplaceLast = 615,
        smReplaceAgain = 616,
        smCopyPasteFileEnd = 620,
        smCopyPasteFileStart = 621,
        smCutPasteFileEnd = 622,
        smCutPasteFileStart = 623,
        smCopyPasteAbove = 624,
        smCopyPasteBelow = 625,
        smPrint = 630,
        smPrintSelection = 631,
        smPrintPreview = 632,
        smPageSetup = 633,
        smSearchMarkReset = 640,
        smSearchMarkNext = 641,
        smSearchMarkPrev = 642,
        smAutoComplete = 700,
        smCodeTemplate = 701,
        smParameterHint = 702,
        smSelCharacter = 703,
        smAutoCorrectCur = 704,
        smAutoCorrectAll = 705,
        smSyncEditSel = 710,
        smSyncEditAll = 711,
        smSyncEditUnset = 712
    }

  /// <summary>
  /// A Panel whose window is handed to the native editor factory. It implements the callback
  /// interface itself, so the native side calls straight back into this object.
  /// </summary>
  public class saEditor : Panel, IsaEditorControlEvents
  {
    /// <summary>
    /// Shape of the native saCreateEditor export: it takes a window handle and returns a raw
    /// pointer, which CreateHandle treats as an IUnknown.
    /// </summary>
    private delegate IntPtr CreateEditorProc(IntPtr wnd);

    /// <summary>
    /// Runtime-callable wrapper for the native editor. It is null until CreateHandle runs and again
    /// after Dispose, which is why each forwarding member checks it first.
    /// </summary>
    private IsaEditorControl pEditor = null;

    /// <summary>
    /// Each of the three events carries only the sender and is raised from the matching
    /// IsaEditorControlEvents method below.
    /// </summary>
    public delegate void TextChangedEventHandler(object sender);
    public event TextChangedEventHandler TextChanged;

    public delegate void PosChangedEventHandler(object sender);
    public event PosChangedEventHandler PosChanged;

    public delegate void DBContextChangedEventHandler(object sender);
    public event DBContextChangedEventHandler DBContextChanged;

    /* CONSTRUCTORS */

    public saEditor()
      : base()
    {
    }

    /* INTERNAL */

    private IntPtr CreateEditor(IntPtr wnd)
    {
      // Looks for the factory in saSqlEdit.dll first.
      var fn = (CreateEditorProc)SqlAssist.Utils.WIN.LoadProcAddr<CreateEditorProc>("saSqlEdit.dll", "saCreateEditor");
      // Falls back to the library that matches the process bitness. IntPtr.Size is 8 in a 64-bit
      // process, which selects sqlassistprefs64.dll, and 4 in a 32-bit one, which selects
      // sqlassistprefs.dll.
      if (fn == null)
        fn = (CreateEditorProc)SqlAssist.Utils.WIN.LoadProcAddr<CreateEditorProc>(IntPtr.Size == 8 ? "sqlassistprefs64.dll" : "sqlassistprefs.dll", "saCreateEditor");
      // When neither lookup yields the export, the exception names the bitness-specific library
      // and propagates out of CreateHandle.
      if (fn == null)
        throw new Exception("SQL Assistant library " + (IntPtr.Size == 8 ? "sqlassistprefs64.dll" : "sqlassistprefs.dll") + " is not found.");
      // Returns whatever pointer the native factory produces for this window.
      return fn(wnd);
    }

    protected override void CreateHandle()
    {
      // The base call must come first: this.Handle only refers to a real window once the base has
      // created it, and the factory needs that handle.
      base.CreateHandle();
      // GetObjectForIUnknown wraps the pointer in a runtime-callable wrapper. The cast then
      // queries for IsaEditorControl by its GUID and throws InvalidCastException if the native
      // object lacks that interface.
      pEditor = (IsaEditorControl)Marshal.GetObjectForIUnknown(CreateEditor(this.Handle));
      // From here on the native side can call OnTextChanged, OnCaretPosChanged and OnDbCtxChanged
      // on this panel.
      if (pEditor != null)
        pEditor.SetEvents(this);
    }

    /// <summary>
    /// Keeps the native editor's layout in step with the panel; size changes before the handle
    /// exists are ignored because pEditor is still null.
    /// </summary>
    protected override void OnClientSizeChanged(EventArgs e)
    {
      base.OnClientSizeChanged(e);
      if (pEditor != null)
        pEditor.Resized();
    }

    /* EVENTS */

    public void OnTextChanged()
    {
      // Invoked by the native editor through the callback interface; with no handler attached, the
      // notification is dropped.
      if (TextChanged != null)
      {
        TextChanged(this);
      }
    }

    public void OnCaretPosChanged()
    {
      // Same pattern for caret moves, surfaced as PosChanged.
      if (PosChanged != null)
      {
        PosChanged(this);
      }
    }

    public void OnDbCtxChanged()
    {
      // Same pattern for database context changes, surfaced as DBContextChanged.
      if (DBContextChanged != null)
      {
        DBContextChanged(this);
      }
    }

    /// <summary>
    /// Overrides Control.Text without using the base value, so the native buffer is the only store.
    /// Reads return an empty string and writes are discarded while no editor exists.
    /// </summary>
    public override String Text
    {
      get
      {
        return pEditor == null ? "" : pEditor.GetText();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetText(value);
      }
    }

    public String SelText
    {
      get
      {
        return pEditor == null ? "" : pEditor.GetSelText();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetSelText(value);
      }
    }

    public int SelStart
    {
      get
      {
        return pEditor == null ? 0 : pEditor.GetSelStart();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetSelStart(value);
      }
    }

    public int SelLength
    {
      get
      {
        return pEditor == null ? 0 : pEditor.GetSelLength();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetSelLength(value);
      }
    }

    /// <summary>
    /// The display toggles read as false and ignore writes while no editor exists. A setting
    /// assigned before the panel's handle is created is therefore lost, not deferred.
    /// </summary>
    public bool ShowGutter
    {
      get
      {
        return pEditor == null ? false : pEditor.GetShowGutter();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetShowGutter(value);
      }
    }

    public bool ShowRightMargin
    {
      get
      {
        return pEditor == null ? false : pEditor.GetShowRightMargin();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetShowRightMargin(value);
      }
    }

    public bool WordWrap
    {
      get
      {
        return pEditor == null ? false : pEditor.GetWordWrap();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetWordWrap(value);
      }
    }

    public bool ShowTopRuler
    {
      get
      {
        return pEditor == null ? false : pEditor.GetShowTopRuler();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetShowTopRuler(value);
      }
    }

    public int Zoom
    {
      get
      {
        return pEditor == null ? 0 : pEditor.GetZoom();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetZoom(value);
      }
    }

    public bool Modified
    {
      get
      {
        return pEditor == null ? false : pEditor.GetModified();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetModified(value);
      }
    }

    /// <summary>
    /// CaretPos, SelStart and SelLength all read 0 without an editor, which looks the same as a
    /// caret at the buffer start with nothing selected.
    /// </summary>
    public int CaretPos
    {
      get
      {
        return pEditor == null ? 0 : pEditor.GetCaretPos();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetCaretPos(value);
      }
    }

    /// <summary>
    /// Works on saEditorCommands codes, a separate set from the saCommands handled by
    /// IsCommandEnabled; returns false when no editor exists.
    /// </summary>
    public bool IsEditorCmdEnabled(saEditorCommands cmd)
    {
      return (pEditor == null ? false : pEditor.IsEditorCmdEnabled(cmd));
    }
    /// <summary>
    /// Does nothing without an editor, the same state in which IsEditorCmdEnabled reports false.
    /// </summary>
    public void ExecEditorCommand(saEditorCommands cmd)
    {
      if (pEditor != null)
        pEditor.ExecEditorCommand(cmd);
    }

    /// <summary>
    /// Passed to and from the native editor as an opaque string; saEditor neither parses nor checks
    /// it.
    /// </summary>
    public String ConnectionInfo
    {
      get
      {
        return pEditor == null ? "" : pEditor.GetConnectionInfo();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetConnectionInfo(value);
      }
    }

    public String CurrentDB
    {
      get
      {
        return pEditor == null ? "" : pEditor.GetCurrentDB();
      }
      set
      {
        if (pEditor != null)
            pEditor.SetCurrentDB(value);
      }
    }

    /// <summary>
    /// AllDatabases, CurrentUser and CurrentSession are read-only values supplied by the native
    /// side; each reads as an empty string without an editor.
    /// </summary>
    public String AllDatabases
    {
      get { return pEditor == null ? "" : pEditor.GetAllDatabases(); }
    }

    public String CurrentUser
    {
      get { return pEditor == null ? "" : pEditor.GetCurrentUser(); }
    }

    public String CurrentSession
    {
      get { return pEditor == null ? "" : pEditor.GetCurrentSession(); }
    }

    /// <summary>
    /// Without an editor, XPos and Line keep whatever values the caller passed in, so preset them
    /// to sentinel values to detect that case.
    /// </summary>
    public void StrPosToCaret(int BufPos, ref int XPos, ref int Line)
    {
        if (pEditor != null)
            pEditor.StrPosToCaret(BufPos, ref XPos, ref Line);
    }

    public bool IsCommandEnabled(saCommands cmd)
    {
      return (pEditor == null ? false : pEditor.IsCommandEnabled(cmd));
    }

    public bool IsValidSAControl()
    {
      // The literal 0 converts implicitly to saCommands even though no named member equals 0. The
      // result is whatever the native side reports for that code, or false when no editor exists.
      return IsCommandEnabled(0);
    }

    /// <summary>
    /// Does nothing without an editor; IsCommandEnabled returns false in the same state.
    /// </summary>
    public void ExecuteCommand(saCommands cmd)
    {
      if (pEditor != null)
        pEditor.ExecuteCommand(cmd);
    }

    public bool InterceptODBCConnection(TDbType dbType, IntPtr connHandle)
    {
      // Forwards an existing ODBC connection handle, tagged dcOdbc, and returns false when no
      // editor exists.
      return (pEditor == null ? false : pEditor.InterceptConnection(dbType, TDcType.dcOdbc, connHandle));
    }

    public bool ResetInterceptedConnection(TDbType dbType, TDcType dcType)
    {
      // Sends IntPtr.Zero in place of a connection pointer; dcType lets the caller name whichever
      // driver kind is being reset.
      return (pEditor == null ? false : pEditor.InterceptConnection(dbType, dcType, IntPtr.Zero));
    }

    /// <summary>
    /// Gives the native editor an ADO.NET connection by wrapping it in a managed object that is
    /// reachable through COM. Returns the native result, or false without an editor.
    /// </summary>
    public bool SetConnection(TDbType dbType, IDbConnection conn)
    {
      if (pEditor != null)
      {
        // Wraps the ADO.NET connection so the native side can use it through the dcNativeADO path.
        SqlAssist.Dbm.DbManager mgr = new SqlAssist.Dbm.DbManager(conn);
        // GetIUnknownForObject returns a pointer to a COM-callable wrapper for mgr with one
        // reference added for this caller.
        var pUnk = Marshal.GetIUnknownForObject(mgr);
        var res = pEditor.InterceptConnection(dbType, TDcType.dcNativeADO, pUnk);
        // Drops the reference that GetIUnknownForObject added, once the native call has returned.
        Marshal.Release(pUnk);
        return res;
      }
      return false;
    }

    protected override void Dispose(bool disposing)
    {
      // Lets the base class tear down the control first, then releases the native editor. This
      // block runs whether disposing is true or false.
      base.Dispose(disposing);
      if (pEditor != null)
      {
        // Drops the runtime-callable wrapper's reference to the native editor.
        System.Runtime.InteropServices.Marshal.ReleaseComObject(pEditor);
        // With the field cleared, later property reads and command calls fall back to their
        // defaults instead of reaching a released wrapper.
        pEditor = null;
      }
    }
  }
}
