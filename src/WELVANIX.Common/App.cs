using System;
using System.Configuration;
using System.Data.SqlClient;

namespace WELVANIX.Common {
  public class App {

    public static readonly App Instance = new App();

    public AppConnection Connection { get; private set; }

    private App() {
      Connection = new AppConnection();
    }
  }

  public class AppConnection {

    /// <summary>
    /// New connection on the AppDb connection string, named appName on the server
    /// </summary>
    public SqlConnection NewConnection(String appName) {
      SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["AppDb"].ConnectionString);
      csb.ApplicationName = appName;
      return new SqlConnection(csb.ConnectionString);
    }
  }
}
