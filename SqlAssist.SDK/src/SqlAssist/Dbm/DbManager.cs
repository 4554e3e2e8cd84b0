using System.Data;

namespace SqlAssist.Dbm
{
  /// <summary>
  /// Holds an ADO.NET connection; saEditor hands its COM IUnknown to the native editor.
  /// </summary>
  public class DbManager
  {
    private IDbConnection conn;

    public DbManager(IDbConnection conn)
    {
      this.conn = conn;
    }
  }
}
