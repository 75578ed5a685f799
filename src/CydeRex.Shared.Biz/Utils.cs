using System.Configuration;
using System.Data.SqlClient;

namespace CydeRex.Shared.Biz {
  public static class Utils {

    /// <summary>
    /// Opens a connection on the connection string named after the connection type
    /// </summary>
    public static SqlConnection NewConnection(ConnectionType connType) {
      SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings[connType.ToString()].ConnectionString);
      cn.Open();
      return cn;
    }
  }
}
