using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CydeRex.Tests {
  /// <summary>
  /// The built tool installed in a temporary folder, its App.config pointing at a SQL Server stand-in of its own
  /// </summary>
  class Site : IDisposable {

    /// <summary>
    /// For a BaseDir such as tests/X/bin/Debug/net10.0, Configuration is Debug, so Bin finds other
    /// projects built in the same configuration.
    /// </summary>
    static readonly String BaseDir = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
    static readonly String Configuration = Path.GetFileName(Path.GetDirectoryName(BaseDir));
    static readonly String Root = FindRoot(BaseDir);

    private String _dir = Directory.CreateTempSubdirectory("ChangeStoreId").FullName;
    private Process _server;

    public Site(String storeType, Boolean withServer = true) {
      Int32 port = FreePort();
      String tool = Bin("src");
      foreach(String file in Directory.GetFiles(tool, "*", SearchOption.AllDirectories)) {
        String to = Path.Combine(_dir, "tool", Path.GetRelativePath(tool, file));
        Directory.CreateDirectory(Path.GetDirectoryName(to));
        File.Copy(file, to);
      }

      String config = Path.Combine(_dir, "tool", "ChangeStoreId.dll.config");
      // Every ",1433;" in the config, a port following a host and comma, becomes the free port,
      // and every value="Store" becomes the requested store type.
      File.WriteAllText(config, File.ReadAllText(config).Replace(",1433;", "," + port + ";").Replace("value=\"Store\"", "value=\"" + storeType + "\""));

      if(withServer) {
        _server = Start(Path.Combine(Bin("stubs/SqlServer"), "SqlServer.dll"), port.ToString(), Path.Combine(_dir, "data"), Path.Combine(Root, "db"));
        while(!_server.StandardOutput.ReadLine().StartsWith("listening")) {
        }
      }
    }

    public (Int32 ExitCode, String Output) Run(params String[] args) {
      using(Process p = Start(Path.Combine(_dir, "tool", "ChangeStoreId.dll"), args)) {
        // Output is read to its end before waiting, so a full pipe cannot stall the tool while
        // nothing reads it.
        String output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, output);
      }
    }

    /// <summary>
    /// Runs sql on the database's SQLite file; the first value it selects, as text
    /// </summary>
    public String Sql(String db, String sql) {
      // Pooling is off so that no cached connection keeps the file open when Dispose deletes the
      // folder.
      using(SqliteConnection cn = new SqliteConnection("Data Source=" + Path.Combine(_dir, "data", db + ".db") + ";Pooling=False")) {
        cn.Open();
        SqliteCommand cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        return Convert.ToString(cmd.ExecuteScalar());
      }
    }

    /// <summary>
    /// Puts a row of the store in every table that only holds store columns
    /// </summary>
    public void SeedTables(String db, Int16 store) {
      // Every column gets the store number; for columns a and b and store 9, this runs INSERT INTO
      // [t] SELECT 9, 9.
      foreach(String table in StoreTables(db))
        Sql(db, String.Format("INSERT INTO [{0}] SELECT {1}", table, String.Join(", ", Columns(db, table).Select(c => store))));
    }

    /// <summary>
    /// After SeedTables of stores 1 and 9 and a change from 1 to 2: every store column holds 2 and 9, and the truncated tables nothing
    /// </summary>
    public void AssertMoved(String db, Func<String, Boolean> truncated) {
      List<String> wrong = new List<String>();
      foreach(String table in StoreTables(db)) {
        foreach(String column in Columns(db, table)) {
          // Sorting makes a moved column read exactly "2,9"; an empty table reads "" because
          // group_concat's NULL becomes an empty string.
          String values = Sql(db, String.Format("SELECT group_concat({1}) FROM (SELECT {1} FROM [{0}] ORDER BY 1)", table, column));
          if(values != (truncated(table) ? "" : "2,9"))
            wrong.Add(table + "." + column + ": " + values);
        }
      }
      Assert.Empty(wrong);
    }

    private IEnumerable<String> StoreTables(String db) {
      // Tables the tests check themselves are left out; a database with no other table yields one
      // empty name, since splitting "" gives one empty string.
      return Sql(db, "SELECT group_concat(name) FROM sqlite_master WHERE type = 'table' AND name NOT IN ('StoreConfig', 'store_dim', 'SystemPropertySet')").Split(',');
    }

    private IEnumerable<String> Columns(String db, String table) {
      return Sql(db, String.Format("SELECT group_concat(name) FROM pragma_table_info('{0}')", table)).Split(',');
    }

    public void Dispose() {
      if(_server != null) {
        // Kill(true) ends the server's whole process tree before the wait.
        _server.Kill(true);
        _server.WaitForExit();
        _server.Dispose();
      }
      Directory.Delete(_dir, true);
    }

    private static Process Start(String dll, params String[] args) {
      ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
      psi.ArgumentList.Add(dll);
      foreach(String arg in args)
        psi.ArgumentList.Add(arg);
      return Process.Start(psi);
    }

    private static String Bin(String project) {
      return Path.Combine(Root, project, "bin", Configuration, "net10.0");
    }

    private static String FindRoot(String dir) {
      while(!File.Exists(Path.Combine(dir, "ChangeStoreId.slnx")))
        dir = Path.GetDirectoryName(dir);
      return dir;
    }

    private static Int32 FreePort() {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      Int32 port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }
  }
}
