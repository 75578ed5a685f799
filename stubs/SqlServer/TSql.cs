// Stand-in for Microsoft SQL Server: the T-SQL that ChangeStoreId sends, turned into SQLite's.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SqlServer {
  static class TSql {

    const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    const String Tables = "(SELECT name, 'U' AS type, 1 AS schema_id FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')";

    // Triggers of disabled tables, by database and table, kept aside until enabled again
    static readonly Dictionary<String, List<String>> DisabledTriggers = new Dictionary<String, List<String>>(StringComparer.OrdinalIgnoreCase);

    public static String ToSqlite(String sql) {
      sql = Regex.Replace(sql, @"\bsys\.tables\b|\bsysobjects\b", Tables, Options);
      sql = Regex.Replace(sql, @"\+\s*'\.'\s*\+", "|| '.' ||", Options);
      // DELETE FROM fires the table's delete triggers, which SQL Server's TRUNCATE TABLE does not.
      sql = Regex.Replace(sql, @"^\s*TRUNCATE\s+TABLE\s+", "DELETE FROM ", Options);
      return Regex.Replace(sql, @"^\s*UPDATE\s+TOP\s*\(\s*(\d+)\s*\)\s+(\S+)\s+SET\s+(.+?)\s+WHERE\s+(.+)$",
          "UPDATE $2 SET $3 WHERE rowid IN (SELECT rowid FROM $2 WHERE $4 LIMIT $1)", Options);
    }

    /// <summary>
    /// ALTER TABLE t DISABLE / ENABLE TRIGGER ALL and NOCHECK / CHECK CONSTRAINT ALL; false for any other statement
    /// </summary>
    public static Boolean AlterTable(SqliteConnection db, String database, String sql) {
      Match m = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+(?:\[dbo\]\.)?(\S+)\s+(?:(DISABLE|ENABLE)\s+TRIGGER|(NOCHECK|CHECK)\s+CONSTRAINT)\s+ALL\s*$", Options);
      if(!m.Success)
        return false;

      String table = m.Groups[1].Value.Trim('[', ']');
      String key = database + "." + table;
      List<String> triggers;
      switch((m.Groups[2].Value + m.Groups[3].Value).ToUpperInvariant()) {
        case "DISABLE":
          List<String> names = new List<String>(), sqls = new List<String>();
          using(SqliteCommand cmd = db.CreateCommand()) {
            cmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type = 'trigger' AND tbl_name = @table COLLATE NOCASE";
            cmd.Parameters.AddWithValue("@table", table);
            using(SqliteDataReader rd = cmd.ExecuteReader()) {
              while(rd.Read()) {
                names.Add(rd.GetString(0));
                sqls.Add(rd.GetString(1));
              }
            }
          }
          // Disabling drops the triggers from the file and keeps their SQL only in this process's
          // memory, so stopping the process loses them, whereas SQL Server keeps a disabled
          // trigger defined.
          foreach(String name in names)
            Run(db, "DROP TRIGGER [" + name + "]");
          lock(DisabledTriggers) {
            if(!DisabledTriggers.TryGetValue(key, out triggers))
              DisabledTriggers[key] = triggers = new List<String>();
            triggers.AddRange(sqls);
          }
          break;

        case "ENABLE":
          lock(DisabledTriggers) {
            if(!DisabledTriggers.Remove(key, out triggers))
              triggers = new List<String>();
          }
          foreach(String trigger in triggers)
            Run(db, trigger);
          break;

        case "NOCHECK":
          // Foreign keys go off for the whole connection, not just for this table as NOCHECK does
          // in SQL Server.
          Run(db, "PRAGMA foreign_keys = OFF");
          break;

        default:
          Run(db, "PRAGMA foreign_keys = ON");
          break;
      }
      return true;
    }

    private static void Run(SqliteConnection db, String sql) {
      using(SqliteCommand cmd = db.CreateCommand()) {
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
      }
    }
  }
}
