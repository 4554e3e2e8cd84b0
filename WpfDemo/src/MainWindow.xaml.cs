namespace Wpf_Demo
{
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Drawing;

using SqlAssist.SDK;

using System.Data.SqlClient;

/// <summary>
/// Simple demo with Wpf host for saedit control
/// </summary>
public partial class MainWindow : Window
{

	public MainWindow()
    {
        InitializeComponent();
		// With no editor yet, only Create is enabled.
		EnableButtons();
    }

	//------------------------------------------------------
    //	Main saedit control
	//------------------------------------------------------

	private saEditor editor = null;

	/// <summary>
	/// Update command buttons enable / disable state
	/// </summary>
	private void EnableButtons()
	{
		bool bValid = editor != null;
		btnCreate.IsEnabled = !bValid;
		btnDispose.IsEnabled = bValid;
		groupBoxOptions.IsEnabled = bValid;
		// The && short-circuit keeps IsValidSAControl from being called on a null editor. Options
		// need only an editor, but connection and commands also need a valid control.
		bValid = bValid && editor.IsValidSAControl();
		groupBoxConnection.IsEnabled = bValid;
		groupBoxCommands.IsEnabled = bValid;
	}

	//---
	private void btnCreate_Click(object sender, RoutedEventArgs e)
    {
		editor = new SqlAssist.SDK.saEditor();
		editor.BackColor = System.Drawing.Color.AliceBlue;
		wHost.Child = editor;
		editor.Text = "type SQL commands here";
		editor.PosChanged += new saEditor.PosChangedEventHandler(Editor_PosChanged);
		EnableButtons();
	}

	//---
	private void btnDispose_Click(object sender, RoutedEventArgs e)
    {
		// After clearing the field, EnableButtons disables Dispose and the groups, so their
		// handlers are not reached with a null editor.
		editor.Dispose();
		editor = null;
		EnableButtons();
	}

	//--- for caret position status
	private void Editor_PosChanged(object sender)
	{
		int nLine = 0, nChar = 0;
		editor.StrPosToCaret( editor.CaretPos, ref nChar, ref nLine );
		slCaretPos.Text = String.Format("{0} : {1}", nLine+1, nChar+1);   
	}

	//------------------------------------------------------
    //	command buttons handler
	//------------------------------------------------------

	/// <summary>
	/// DB Explorer dialog
	/// </summary>
	private void btnDBExplorer_Click(object sender, RoutedEventArgs e)
	{
		editor.ExecuteCommand(saCommands.CMD_DB_EXPLORER);
	}

	/// <summary>
	/// All T-Sql reference dialog
	/// </summary>
	private void btnSQLRef_Click(object sender, RoutedEventArgs e)
	{
		editor.ExecuteCommand(saCommands.CMD_REFERENCE);   
	}

	/// <summary>
	/// Code structury dialog
	/// </summary>
	private void btnCodeStruct_Click(object sender, RoutedEventArgs e)
	{
		editor.ExecuteCommand(saCommands.CMD_STRUCTURE);  }

	/// <summary>
	/// Check syntax quick reaction
	/// </summary>
	private void btnCheckSyntax_Click(object sender, RoutedEventArgs e)
    {
		editor.ExecuteCommand(saCommands.CMD_SYNCHECK);   
	}

	/// <summary>
	/// Format Code quick reaction
	/// </summary>
	private void btnFormatCode_Click(object sender, RoutedEventArgs e)
    {
		editor.ExecuteCommand(saCommands.CMD_FORMAT_CODE);   
	}

	//------------------------------------------------------
    //  TDbType.dbSqlServer - intercept from C# only
	//------------------------------------------------------
	/// <summary>
	/// DB connection from C#
	/// </summary>
	private void btnInterceptADO_Click(object sender, RoutedEventArgs e)
	{
		// create SqlConnection
		SqlConnection cn = new SqlConnection();
		cn.ConnectionString = textBoxConnStr.Text;

		// open DB connection and notify SqlAssist
		try 
		{
			cn.Open();
			// The editor is handed the connection only after Open succeeds. Any failure from
			// either call is shown in a message box and leaves the editor as it was.
			editor.SetConnection( TDbType.dbSqlServer, cn);
		}
		catch (Exception ex)
		{
			System.Windows.MessageBox.Show(ex.Message, "Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}

	//------------------------------------------------------
    //	enable / disable options
	//------------------------------------------------------
	private void checkBoxGutter_Checked(object sender, RoutedEventArgs e)
	{
		// The option handlers leave the editor untouched when none exists.
		if (editor != null)
			editor.ShowGutter = checkBoxGutter.IsChecked ?? false;
	}
	private void checkBoxRuler_Checked(object sender, RoutedEventArgs e)
	{
		if (editor != null)
			editor.ShowTopRuler = checkBoxRuler.IsChecked ?? false;
	}
	private void checkBoxRightMargin_Checked(object sender, RoutedEventArgs e)
	{
		if (editor != null)
			editor.ShowRightMargin = checkBoxRightMargin.IsChecked ?? false;
	}
	private void checkBoxWordWrap_Click(object sender, RoutedEventArgs e)
	{
		if (editor != null)
			editor.WordWrap = checkBoxWordWrap.IsChecked ?? false;
	}
}
}
