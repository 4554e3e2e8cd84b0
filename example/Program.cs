using System;
using System.IO;
using System.Windows.Forms;
using SqlAssist.SDK;

namespace SqlAssist.Example
{
  /// <summary>
  /// Hosts one saEditor on a form: loads the SQL file named on the command line and shows the
  /// caret's line and character in the title.
  /// </summary>
  static class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      var form = new Form();
      var editor = new saEditor();
      editor.Dock = DockStyle.Fill;
      form.Controls.Add(editor);
      // The editor exists once the form has created its controls.
      form.Load += (sender, e) =>
      {
        editor.Text = args.Length > 0 ? File.ReadAllText(args[0]) : "select name from sys.databases";
        editor.ShowGutter = true;
      };
      editor.PosChanged += sender =>
      {
        int xPos = 0, line = 0;
        editor.StrPosToCaret(editor.CaretPos, ref xPos, ref line);
        form.Text = String.Format("{0} : {1}", line + 1, xPos + 1);
      };
      Application.Run(form);
    }
  }
}
