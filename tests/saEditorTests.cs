/*
 * Tests drive one saEditor docked in a shown form and check text, selection, caret, display
 * options, event order, position mapping, commands, connections, resizing and disposal. xUnit
 * builds a new instance of the class for each test, so each test starts with a fresh form and
 * editor whose handle was created in the constructor. Effects that only the native side can report
 * are read from what it writes to stderr. A separate editor that never gets a handle shows what
 * every member does before creation.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SqlAssist.SDK;
using Xunit;

namespace SqlAssist.SDK.Tests
{
  /// <summary>
  /// Runs saEditor on a shown form with the editor stand-in from stubs/ loaded.
  /// </summary>
  public class saEditorTests : IDisposable
  {
    private Form form = new Form();
    private saEditor editor = new saEditor();

    public saEditorTests()
    {
      editor.Dock = DockStyle.Fill;
      // CreateControl throws a creation failure here instead of into a dialog of the shown form.
      editor.CreateControl();
      form.Controls.Add(editor);
      form.Show();
    }

    public void Dispose()
    {
      // Disposing the form also disposes its child controls, the editor among them.
      form.Dispose();
    }

    [DllImport("libc")]
    private static extern int dup(int fd);

    [DllImport("libc")]
    private static extern int dup2(int fd, int fd2);

    /// <summary>
    /// Returns what the native side writes to stderr while the action runs.
    /// </summary>
    private static string NativeStderr(Action action)
    {
      string path = Path.GetTempFileName();
      // Keeps a copy of descriptor 2 so that the real stderr can be put back once the action has
      // run.
      int saved = dup(2);
      using (var file = File.OpenWrite(path))
      {
        // Points descriptor 2 at the temporary file, so native writes during the action land in
        // that file.
        dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
        action();
        // Restores stderr while the file is still open, so later native output goes to the real
        // stream again.
        dup2(saved, 2);
      }
      // The file is read only after the using block has closed it.
      string text = File.ReadAllText(path);
      File.Delete(path);
      return text;
    }

    [Fact]
    public void HandleCreationMakesValidEditor()
    {
      Assert.True(editor.IsValidSAControl());
      Assert.Equal(100, editor.Zoom);
    }

    [Fact]
    public void EditsTextSelectionAndCaret()
    {
      editor.Text = "select 1 from t";
      Assert.Equal("select 1 from t", editor.Text);
      Assert.True(editor.Modified);
      editor.Modified = false;
      Assert.False(editor.Modified);

      // Worked example: position 7 of "select 1 from t" is the "1", so a length of 1 selects just
      // that character.
      editor.SelStart = 7;
      editor.SelLength = 1;
      Assert.Equal("1", editor.SelText);
      editor.SelText = "42";
      Assert.Equal("select 42 from t", editor.Text);
      // Inserting "42" at 7 leaves the caret after the inserted text, at 7 + 2 = 9, and collapses
      // the selection.
      Assert.Equal(9, editor.CaretPos);
      Assert.Equal(0, editor.SelLength);
      Assert.True(editor.Modified);

      // Moving the caret also moves the selection start with it, as the next two asserts show.
      editor.CaretPos = 3;
      Assert.Equal(3, editor.CaretPos);
      Assert.Equal(3, editor.SelStart);
    }

    [Fact]
    public void DisplayOptionsKeepTheirValues()
    {
      editor.ShowGutter = true;
      editor.ShowTopRuler = true;
      editor.ShowRightMargin = true;
      editor.WordWrap = true;
      editor.Zoom = 150;
      Assert.True(editor.ShowGutter && editor.ShowTopRuler && editor.ShowRightMargin && editor.WordWrap);
      Assert.Equal(150, editor.Zoom);
      editor.ShowTopRuler = false;
      editor.WordWrap = false;
      Assert.False(editor.ShowTopRuler || editor.WordWrap);
      Assert.True(editor.ShowGutter && editor.ShowRightMargin);
    }

    [Fact]
    public void EditorCallbacksRaiseEvents()
    {
      string raised = "";
      editor.TextChanged += sender => raised += "text ";
      editor.PosChanged += sender => raised += "pos ";
      editor.DBContextChanged += sender => raised += "db ";
      editor.Text = "select 1";
      editor.CaretPos = 2;
      editor.SelStart = 1;
      editor.SelText = "x";
      editor.CurrentDB = "master";
      // Order traced: setting Text raises text, CaretPos and SelStart each raise pos, SelText
      // raises text, and CurrentDB raises db.
      Assert.Equal("text pos pos text db ", raised);
    }

    [Fact]
    public void StrPosToCaretGivesColumnThenLine()
    {
      // Both "\r\n" and "\n" end a line; the lines begin at indexes 0, 10 and 17.
      editor.Text = "select 1\r\nfrom t\nwhere x";
      int xPos = -1, line = -1;
      // Index 12 is the third character of "from t", so the column is 2 and the line is 1, both
      // zero-based.
      editor.StrPosToCaret(12, ref xPos, ref line);
      Assert.Equal(2, xPos);
      Assert.Equal(1, line);
      editor.StrPosToCaret(editor.Text.Length, ref xPos, ref line);
      Assert.Equal(7, xPos);
      Assert.Equal(2, line);
    }

    [Fact]
    public void CommandsReachTheEditor()
    {
      Assert.True(editor.IsEditorCmdEnabled(saEditorCommands.smSelectAll));
      Assert.True(editor.IsCommandEnabled(saCommands.CMD_FORMAT_CODE));
      string log = NativeStderr(() =>
      {
        editor.ExecEditorCommand(saEditorCommands.smSelectAll);
        editor.ExecuteCommand(saCommands.CMD_FORMAT_CODE);
      });
      // The log must show each call reaching the native side, together with the number it was
      // given.
      Assert.Contains("ExecEditorCommand 306", log);
      Assert.Contains("ExecuteCommand 60915", log);
    }

    [Fact]
    public void ConnectionsReachTheEditor()
    {
      int changes = 0;
      editor.DBContextChanged += sender => changes++;
      Assert.True(editor.SetConnection(TDbType.dbSqlServer, new SqlConnection()));
      Assert.True(editor.ResetInterceptedConnection(TDbType.dbSqlServer, TDcType.dcNativeADO));
      Assert.True(editor.InterceptODBCConnection(TDbType.dbSqlServer, new IntPtr(1234)));
      Assert.True(editor.ResetInterceptedConnection(TDbType.dbSqlServer, TDcType.dcOdbc));
      // Each of the four connection calls raises DBContextChanged once.
      Assert.Equal(4, changes);

      editor.ConnectionInfo = "Server=.;Database=master";
      editor.CurrentDB = "master";
      Assert.Equal("Server=.;Database=master", editor.ConnectionInfo);
      Assert.Equal("master", editor.CurrentDB);
      Assert.Equal("", editor.AllDatabases + editor.CurrentUser + editor.CurrentSession);
    }

    [Fact]
    public void ResizeReachesTheEditor()
    {
      // Widening the form resizes the docked editor, and the native side logs the resize.
      string log = NativeStderr(() => form.ClientSize = new Size(form.ClientSize.Width + 50, form.ClientSize.Height));
      Assert.Contains("Resized", log);
    }

    [Fact]
    public void DisposeReleasesTheEditor()
    {
      editor.Text = "select 1";
      editor.Dispose();
      // A second Dispose must not throw.
      editor.Dispose();
      Assert.Equal("", editor.Text);
      Assert.False(editor.IsValidSAControl());
    }

    [Fact]
    public void FileVersionComesFromSAVersionInfo()
    {
      var version = typeof(saEditor).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
      Assert.Equal("9.5.409.0", version.Version);
    }

    [Fact]
    public void NoEditorBeforeHandle()
    {
      // This editor never gets a handle, so setters are ignored and getters return empty strings,
      // zero or false.
      var bare = new saEditor();
      bare.Text = "select 1";
      bare.ShowGutter = true;
      bare.Zoom = 150;
      bare.CaretPos = 3;
      Assert.Equal("", bare.Text + bare.SelText + bare.ConnectionInfo + bare.CurrentDB + bare.AllDatabases);
      Assert.Equal(0, bare.Zoom + bare.CaretPos + bare.SelStart + bare.SelLength);
      Assert.False(bare.ShowGutter || bare.Modified || bare.IsValidSAControl());
      int xPos = 5, line = 6;
      // With no handle, the ref arguments keep the values they came in with.
      bare.StrPosToCaret(3, ref xPos, ref line);
      Assert.Equal(5, xPos);
      Assert.Equal(6, line);
      Assert.False(bare.SetConnection(TDbType.dbSqlServer, new SqlConnection()));
      Assert.False(bare.InterceptODBCConnection(TDbType.dbSqlServer, new IntPtr(1234)));
      Assert.False(bare.ResetInterceptedConnection(TDbType.dbSqlServer, TDcType.dcOdbc));
    }
  }
}
