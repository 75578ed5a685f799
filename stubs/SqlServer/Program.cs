// Stand-in for Microsoft SQL Server: listens on 127.0.0.1 and serves each database from dataDir/NAME.db,
// created at start from schemaDir/NAME.sql when missing.
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer {
  class Program {

    private static void Main(String[] args) {
      Int32 port = args.Length > 0 ? Int32.Parse(args[0]) : 1433;
      String dataDir = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
      String schemaDir = args.Length > 2 ? args[2] : "db";

      Directory.CreateDirectory(dataDir);
      foreach(String schema in Directory.GetFiles(schemaDir, "*.sql")) {
        String file = Path.Combine(dataDir, Path.GetFileNameWithoutExtension(schema) + ".db");
        if(File.Exists(file))
          continue;

        using(SqliteConnection cn = new SqliteConnection("Data Source=" + file)) {
          cn.Open();
          SqliteCommand cmd = cn.CreateCommand();
          cmd.CommandText = File.ReadAllText(schema);
          cmd.ExecuteNonQuery();
        }
        Console.WriteLine("created {0}", file);
      }

      // Only loopback clients can connect, whereas SQL Server can take TCP clients from other
      // machines.
      TcpListener listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      Console.WriteLine("listening on 127.0.0.1:{0}", port);
      while(true) {
        TcpClient client = listener.AcceptTcpClient();
        client.NoDelay = true;
        new Thread(() => {
          using(client) {
            try {
              new TdsSession(client.GetStream(), dataDir).Run();
            } catch(IOException) {
              // the client went away
            }
          }
        }).Start();
      }
    }
  }
}
