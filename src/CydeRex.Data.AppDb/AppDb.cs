/*
 * Reads and writes named rows of the SystemPropertySet table through Dapper. AppDb disposes the
 * connection it is given, and its table object shares that connection, so neither works after
 * Dispose.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Linq;

namespace CydeRex.Data.AppDb {
  public class AppDb : IDisposable {

    private SqlConnection _cn;

    public SystemPropertySetTable SystemPropertySet { get; private set; }

    public AppDb(SqlConnection cn, String appName) {
      _cn = cn;
      SystemPropertySet = new SystemPropertySetTable(cn);
    }

    public void Dispose() {
      _cn.Dispose();
    }
  }

  public class SystemPropertySetTable {

    private SqlConnection _cn;

    public SystemPropertySetTable(SqlConnection cn) {
      _cn = cn;
    }

    public SystemPropertySet Get(String name) {
      // Gives null when no row has that name; when names repeat, the first row returned wins.
      return _cn.Query<SystemPropertySet>("SELECT * FROM SystemPropertySet WHERE prop_set_name = @Name", new { Name = name }).FirstOrDefault();
    }

    public Int32 Update(SystemPropertySet row) {
      // Matches rows on prop_set_name and gives the count of rows changed, which is zero when the
      // name is missing.
      return _cn.Execute("UPDATE SystemPropertySet SET prop_set_value = @prop_set_value WHERE prop_set_name = @prop_set_name", row);
    }
  }

  public class SystemPropertySet {
    public String prop_set_name { get; set; }
    public String prop_set_value { get; set; }
  }
}
