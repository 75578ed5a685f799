namespace CydeRex
{
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Dapper;
    using NLog;

    /// <summary>
    /// Database object type: trigger or constraint
    /// </summary>
    public enum DbObjectType
    {
        /// <summary>
        /// Trigger
        /// </summary>
        Trigger = 0,

        /// <summary>
        /// Constraint
        /// </summary>
        Constraint = 1
    }

    /// <summary>
    /// Trigger utls to enable or disable triggers
    /// </summary>
    public class DbTriggerUtils
    {
        /// <summary>
        /// Enables all triggers and constraints for STORE_NUMBER change on the database.
        /// </summary>
        /// <param name="log">Logger</param>
        /// <param name="cn">Database connection.</param>
        /// <param name="storeType">Trgger Store Type</param>
        /// <param name="connType">Database connection type.</param>
        public static void EnableTriggersConstraintsForStoreNumberChange(Logger log, SqlConnection cn, StoreType storeType, ConnectionType connType)
        {
            // quotename brackets the schema and table so names with spaces or brackets stay valid
            // inside the ALTER TABLE text. Every table is included, sorted by table name only.
            IEnumerable<string> tlist = cn.Query<string>("select quotename(schema_name(schema_id)) + '.' + quotename(name) from sys.tables order by name");
            foreach (string tableName in tlist)
            {
                // Statements run one at a time. If one throws, earlier tables stay changed and
                // later ones are left as they were.
                string sql = "alter table " + tableName + " enable trigger all";
                log.Debug(sql);
                cn.Execute(sql);

                // Without WITH CHECK, rows written while constraints were off are not revalidated.
                sql = "alter table " + tableName + " check constraint all";
                log.Debug(sql);
                cn.Execute(sql);
            }
        }

        /// <summary>
        /// Disables all triggers and constraints for STORE_NUMBER change on the database.
        /// </summary>
        /// <param name="log">Logger</param>
        /// <param name="cn">Database connection.</param>
        /// <param name="storeType">Trgger Store Type</param>
        /// <param name="connType">Database connection type.</param>
        public static void DisableTriggersConstraintsForStoreNumberChange(Logger log, SqlConnection cn, StoreType storeType, ConnectionType connType)
        {
            IEnumerable<string> tlist = cn.Query<string>("select quotename(schema_name(schema_id)) + '.' + quotename(name) from sys.tables order by name");
            foreach (string tableName in tlist)
            {
                // Until the enable counterpart runs, triggers don't fire and foreign key and check
                // constraints aren't enforced. Primary key and unique constraints still are.
                string sql = "alter table " + tableName + " disable trigger all";
                log.Debug(sql);
                cn.Execute(sql);

                sql = "alter table " + tableName + " nocheck constraint all";
                log.Debug(sql);
                cn.Execute(sql);
            }
        }
    }
}
