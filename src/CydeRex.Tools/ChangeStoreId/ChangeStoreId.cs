/*
 * Moves every record of one store number to another store number across the local SQL Server
 * databases, using the -oid (old) and -nid (new) command-line values. DoWork checks both ids,
 * stops the sgcrond service, then picks databases from the licensed StoreType: a CydeRex or
 * CydeRexHq database goes to CydeRexDb, and a CydeRexDw warehouse goes to CydeRexDwDb. Each
 * handler gets its table/column list from GetDataSourcesByStoreTypeConnectionType and disables
 * triggers and constraints. It then copies the parent store row under the new id, updates or
 * truncates every listed table, deletes the old parent row, and re-enables triggers in a finally
 * block. Last, DoWork may rewrite the stored Settings.Shared property set, then restarts the
 * service.
 */
using Dapper;
using CydeRex.Biz.Poco;
using CydeRex.Shared.Biz;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using CydeRex.Settings;
using WELVANIX.Common;
using WELVANIX.Common.Serialization;
using CydeRex.Data.AppDb;

namespace CydeRex {
  /// <summary>
  /// Console program whose members are all static; the only shared state is the logger and the two
  /// constants, so the database handlers get everything else through their parameters.
  /// </summary>
  class ChangeStoreId {

    /// <summary>
    /// One logger for the whole class, shared by the static methods, including the usage text and
    /// the per-table timings.
    /// </summary>
    static private Logger _log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Upper limit on rows changed by one UPDATE statement. With 250,000 matching rows the batch
    /// loop runs the UPDATE four times (100,000, 100,000, 50,000, then 0, which ends the loop).
    /// </summary>
    const int BATCH_SIZE = 100000;
    /// <summary>
    /// Command timeout in seconds, handed to Dapper for the copy, truncate, update and delete
    /// statements, so 1800 gives each single statement up to 30 minutes.
    /// </summary>
    const int CN_TIMEOUT = 1800;

    /// <summary>
    /// Entry point: wraps the whole run in a ConsoleApp, which parses the arguments and is disposed
    /// when the using block ends, even on early return.
    /// </summary>
    private static void Main(string[] args) {
      using(ConsoleApp ca = new ConsoleApp(args)) {
        try {
          // When the mutex cannot be acquired, Main returns at once, so no services are touched
          // and no database is changed.
          if(!ca.AcquireMutex())
            return;

          // All real work happens here; every validation failure inside DoWork only logs and
          // returns normally.
          DoWork(ca);
        } catch(Exception ex) {
          // Any exception escaping DoWork lands here, including one thrown part way through the
          // database changes. The remaining DoWork steps, including the settings update and
          // ManageServices(false), do not run in that case.
          ca.HandleException(ex);
          return;
        }
      }
    }

    /// <summary>
    /// Validates the two ids, then runs the database changes for the licensed store type. The order
    /// is fixed: stop the service, change the databases, save settings, restart the service.
    /// </summary>
    private static void DoWork(ConsoleApp ca) {
      // Read once before anything else; the switch below uses it to choose which databases are
      // opened and which table list each gets.
      StoreType storeType = Licensing.StoreType;

      // Both -oid and -nid must be present; if either is absent, only an error and the usage text
      // are logged.
      if(!ca.CommandLineParser.Params.ContainsKey("oid")
          || !ca.CommandLineParser.Params.ContainsKey("nid")) {
        _log.Error("Missing Parameter(s):  Old Store Id(oid) and New Store Id must be provided");
        // ShowUsage writes at Debug level, so the usage text only appears where Debug logging is
        // enabled.
        ShowUsage();
      } else {
        Boolean valid;
        Int16 oldStoreId = 0;
        // Int16.TryParse accepts only whole numbers from -32768 to 32767, so "40000" or "12a" fail
        // here and the run stops with a logged error.
        valid = Int16.TryParse(ca.CommandLineParser.Params["oid"], out oldStoreId);
        if(!valid) {
          _log.Error("Invalid Parameter Old Store Id(oid): {0:g0}", ca.CommandLineParser.Params["oid"]);
        } else {
          Int16 newStoreId = 0;
          valid = Int16.TryParse(ca.CommandLineParser.Params["nid"], out newStoreId);
          if(!valid) {
            _log.Error("Invalid Parameter New Store Id(nid): {0:g0}", ca.CommandLineParser.Params["nid"]);
          } else if(newStoreId == 0 || oldStoreId == 0 || newStoreId == oldStoreId) {
            _log.Error("Invalid Parameters:  Old Store Id(oid): {0:g0}; New Store Id(nid): {1:g0}",
                ca.CommandLineParser.Params["oid"], ca.CommandLineParser.Params["nid"]);
          } else {
            // Stays true on every path except the ChainStore branch where the new store number
            // belongs to a chain store; there the settings rewrite below is skipped.
            Boolean updatePropertySet = true;

            // The service is stopped before any table is touched and started again by
            // ManageServices(false) at the end of this block.
            ManageServices(true);
            // Each case opens its own connections and disposes them before the next step; a
            // StoreType not listed here changes no database but still reaches the settings update
            // and the service restart.
            switch(storeType) {
              case StoreType.Store: {
                  // Local DB is CydeRex for Store
                  using(SqlConnection cn = Shared.Biz.Utils.NewConnection(ConnectionType.CydeRex)) {
                    // A Store has one local database, CydeRex, processed with the Store table
                    // list.
                    CydeRexDb(cn, GetDataSourcesByStoreTypeConnectionType(storeType, ConnectionType.CydeRex), oldStoreId, newStoreId, storeType, ConnectionType.CydeRex);
                  }
                }
                break;

              case StoreType.ChainStore: {
                  // Local DB is CydeRexHq for HQ or ChainStore

                  // Determine if DB for ChainStore
                  Boolean isChainStore = false;
                  // This connection stays open for both the table changes and the StoreConfig
                  // lookup after them.
                  using(SqlConnection cn = Shared.Biz.Utils.NewConnection(ConnectionType.CydeRexHq)) {
                    // Runs first so that the StoreConfig row under the new id exists for the query
                    // that follows.
                    CydeRexDb(cn, GetDataSourcesByStoreTypeConnectionType(storeType, ConnectionType.CydeRexHq), oldStoreId, newStoreId, storeType, ConnectionType.CydeRexHq);

                    // Verify SoftwareVersion stored in the StoreConfig of the new store number
                    StoreConfigPoco storeConfig = (from sc in cn.Query<StoreConfigPoco>(@"SELECT * FROM StoreConfig WHERE StoreId = @StoreId", new { StoreId = newStoreId }) select sc).FirstOrDefault();
                    // Reads the StoreConfig row now stored under the new id, which CydeRexDb
                    // copied from the old row. The store counts as a chain store unless
                    // SoftwareVersion, trimmed and upper-cased, equals "HQ", so " hq " counts as
                    // HQ. If no row is found, isChainStore stays false and CydeRexDw is not
                    // touched.
                    if(storeConfig != null)
                      isChainStore = storeConfig.SoftwareVersion.ToUpper().Trim() != "HQ";
                  }

                  // ToYesNo turns the flag into the text written to the debug log.
                  _log.Debug(String.Format("Is store number for a ChainStore? {0}", isChainStore.ToYesNo()));
                  // Only a chain store gets its CydeRexDw database changed; an HQ reached through
                  // this branch stops after CydeRexHq.
                  if(isChainStore) {
                    // Clearing the flag here skips the Settings.Shared rewrite below for a chain
                    // store.
                    updatePropertySet = false;

                    // Only the ChainStore will have a CydeRexDw DB
                    using(SqlConnection cn = Shared.Biz.Utils.NewConnection(ConnectionType.CydeRexDw)) {
                      CydeRexDwDb(cn, GetDataSourcesByStoreTypeConnectionType(storeType, ConnectionType.CydeRexDw), oldStoreId, newStoreId, storeType);
                    }
                  }
                }
                break;

              // HeadQuarters has two local databases; CydeRex is changed and closed before
              // CydeRexDw is opened.
              case StoreType.HeadQuarters: {
                  // Local DB is CydeRex and CydeRexDw for HQ

                  // CydeRex
                  using(SqlConnection cn = Shared.Biz.Utils.NewConnection(ConnectionType.CydeRex)) {
                    // Uses the HeadQuarters list for CydeRex, which has no staging tables to
                    // truncate.
                    CydeRexDb(cn, GetDataSourcesByStoreTypeConnectionType(storeType, ConnectionType.CydeRex), oldStoreId, newStoreId, storeType, ConnectionType.CydeRex);
                  }

                  // CydeRexDw
                  using(SqlConnection cn = Shared.Biz.Utils.NewConnection(ConnectionType.CydeRexDw)) {
                    // The CydeRexDw list does not depend on storeType, so this gets the same
                    // warehouse tables as the chain store path.
                    CydeRexDwDb(cn, GetDataSourcesByStoreTypeConnectionType(storeType, ConnectionType.CydeRexDw), oldStoreId, newStoreId, storeType);
                  }
                }
                break;

              // Reached for any other StoreType; only a warning is logged, and execution continues
              // to the settings update and restart.
              default:
                _log.Warn("Unsupported StoreType");
                break;
            }

            // Update local settings
            //  if we changed the store number in CydeRexDw the LicenseInfo provides the new StoreNumber
            if(updatePropertySet) {
              // Runs for Store, HeadQuarters, unsupported types, and ChainStore when the new
              // number is not a chain store.
              _log.Debug("changing store # in settings to {0:g0}", newStoreId);
              // Sets the in-memory value before the property set is serialized below.
              Settings.Shared.StoreNumber = newStoreId;
              // A separate connection, named for this tool, used only for the property set update.
              SqlConnection cn = App.Instance.Connection.NewConnection("ChangeStoreId");
              // AppDb wraps the connection for the settings tables and is disposed at the end of
              // the using block.
              using(AppDb appDb = new AppDb(cn, "ChangeStoreId")) {
                using(XmlSerializer xs = new XmlSerializer()) {
                  // Serializes a newly created Settings.Shared instance; the resulting XML becomes
                  // the saved settings for that type.
                  object entity = Activator.CreateInstance(typeof(Settings.Shared));
                  System.Xml.XmlDocument xdoc = xs.Serialize(entity);
                  // The property set row is found by the full type name of Settings.Shared; its
                  // XML value is replaced in the next two lines.
                  SystemPropertySet ps = appDb.SystemPropertySet.Get(typeof(Settings.Shared).FullName);
                  ps.prop_set_value = xdoc.OuterXml;
                  // Writes the new XML back through AppDb, replacing the earlier stored value for
                  // that key.
                  appDb.SystemPropertySet.Update(ps);
                }
              }
            }

            // Restarts the service that was stopped before the database work; only reached when no
            // exception was thrown above.
            ManageServices(false);
          }
        }
      }
    }

    /// <summary>
    /// Pass true to stop each listed service before changes and false to start it afterwards; the
    /// call only acts when the service is in the opposite steady state.
    /// </summary>
    private static void ManageServices(Boolean stopServices) {
      // services
      List<String> serviceNames = new List<string>();
      // The list holds a single service name; more names here would each be handled in turn by the
      // loop below.
      serviceNames.Add("sgcrond");

      // Each service has its own try block, so a failure with one name is logged and the loop
      // moves on to the next.
      foreach(String serviceName in serviceNames) {
        try {
          _log.Info(String.Format("Managing {0} service", serviceName));
          // The controller refers to the service by name on the local machine; a bad name fails
          // when Status is read and is caught below.
          ServiceController serviceController = new ServiceController(serviceName);
          // Wait limit for the stop or start to finish: 30 seconds.
          TimeSpan timeSpan = new TimeSpan(0, 0, 30);
          // Only Running and Stopped lead to an action; any pending or paused state is just
          // logged.
          switch(serviceController.Status) {
            case ServiceControllerStatus.Running: {
                if(stopServices) {
                  // Stop only asks the service to stop; the wait on the next line holds DoWork
                  // back until it has stopped or 30 seconds pass.
                  serviceController.Stop();
                  // WaitForStatus throws if the service has not stopped within 30 seconds; the
                  // catch below logs it and the database work continues.
                  serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeSpan);
                  _log.Debug(String.Format("{0} service stopped!", serviceName));
                } else
                  _log.Debug(String.Format("{0} service already running!", serviceName));
              }
              break;

            // A stopped service is left as is when stopping, and started when this is the restart
            // call.
            case ServiceControllerStatus.Stopped: {
                if(stopServices)
                  _log.Debug(String.Format("{0} service already stopped!", serviceName));
                else {
                  // Start is followed by a wait of up to 30 seconds for Running; a timeout throws
                  // and is logged below.
                  serviceController.Start();
                  serviceController.WaitForStatus(ServiceControllerStatus.Running, timeSpan);
                  _log.Debug(String.Format("{0} service started!", serviceName));
                }
              }
              break;

            // Transitional states such as StartPending or StopPending are logged and left alone,
            // so the service may still be running during the database changes.
            default:
              _log.Debug(String.Format("{0} service status: {1}", serviceName, serviceController.Status));
              break;
          }
        } catch(Exception ex) {
          // The error is logged, not rethrown, so a service that cannot be stopped or started
          // never stops the store number change.
          _log.Error(ex);
        }
      }
    }

    /// <summary>
    /// Changes one CydeRex or CydeRexHq database from oldStoreId to newStoreId. It first makes sure
    /// a StoreConfig row exists under the new id, then processes every source in list order, then
    /// deletes the old StoreConfig row. Triggers and constraints are re-enabled in the finally
    /// block, even when a step throws.
    /// </summary>
    private static void CydeRexDb(SqlConnection cn, List<ChangeStoreNumberSource> sources, Int16 oldStoreId, Int16 newStoreId, StoreType storeType, ConnectionType connType) {
      // ServerVersion is a dotted string such as "8.00.2039", which parses to Major 8, or
      // "15.00.2000", which parses to Major 15; the major number picks the batching method below.
      Version serverVersion = new Version(cn.ServerVersion);
      _log.Debug(String.Format("Handle CydeRex database [SQL Version: {0}]", serverVersion));

      try {
        _log.Info("Disable triggers and constraints");
        // Disabled before any row changes and paired with the Enable call in the finally block, so
        // the database is not left with triggers off if a later statement fails.
        DbTriggerUtils.DisableTriggersConstraintsForStoreNumberChange(_log, cn, storeType, connType);

        Boolean oldStoreConfig = true;
        // Only a Store database checks for an old StoreConfig row; for other types the flag stays
        // true, so the copy and the final delete always run.
        if(storeType == StoreType.Store) {
          StoreConfigPoco storeConfig = (from sc in cn.Query<StoreConfigPoco>(@"SELECT * FROM StoreConfig WHERE StoreId = @StoreId", new { StoreId = oldStoreId }) select sc).FirstOrDefault();
          // With no old row for a Store, the copy and the final delete are both skipped, but all
          // listed tables are still updated.
          if(storeConfig == null)
            oldStoreConfig = false;
        }

        // The copy runs before the tables are changed, so a StoreConfig row for the new id exists
        // before the other rows point at it; the old row is removed only after them.
        if(oldStoreConfig) {
          // Duplicate row
          _log.Info(String.Format("Insert new StoreConfig [{0:g0}]", newStoreId));
          // If the new id already has a StoreConfig row, it is kept as is and only a warning is
          // logged; the old row is still deleted at the end.
          StoreConfigPoco storeConfig = (from sc in cn.Query<StoreConfigPoco>(@"SELECT * FROM StoreConfig WHERE StoreId = @StoreId", new { StoreId = newStoreId }) select sc).FirstOrDefault();
          if(storeConfig == null) {
            // INSERT ... SELECT copies the old row column by column under the new StoreId; if no
            // row has the old id, it inserts nothing and no error is raised.
            cn.Execute(@"
INSERT INTO StoreConfig
           ([StoreId]
           ,[StoreName]
           ,[StoreAddress1]
           ,[StoreAddress2]
           ,[StoreCity]
           ,[StoreState]
           ,[StoreZip]
           ,[BillAddress1]
           ,[BillAddress2]
           ,[BillCity]
           ,[BillState]
           ,[BillZip]
           ,[ShipAddress1]
           ,[ShipAddress2]
           ,[ShipCity]
           ,[ShipState]
           ,[ShipZip]
           ,[MaxCashBack]
           ,[AmtDaysNoMove]
           ,[ToleranceType]
           ,[ToleranceAmount]
           ,[ToleranceQtyType]
           ,[ToleranceQtyAmount]
           ,[ReceiveOption]
           ,[CanWriteGeneralLedger]
           ,[OrderSequence]
           ,[HandHeldDisplay]
           ,[LastSILFileNumber]
           ,[DefaultSILId]
           ,[DefaultSILDest]
           ,[AutoAcceptFCost]
           ,[AutoAcceptAllow]
           ,[AutoAcceptCompet]
           ,[AutoAcceptCostBreak]
           ,[AutoAcceptFPrice]
           ,[AutoAcceptFSPrice]
           ,[AllNewItems]
           ,[ItemStatus]
           ,[Pack]
           ,[SupplierSku]
           ,[AutoLowerUPC]
           ,[AutoUpperUPC]
           ,[VersionID]
           ,[SoftwareVersion]
           ,[PhysicalHostName]
           ,[ServiceEndpoint]
           ,[IbmPosIpAddr]
           ,[IbmPosFtpUid]
           ,[IbmPosFtpPwd]
           ,[IbmPosFtpTlogPath]
           ,[IbmPosFtpTlogFilespec]
           ,[ConnectString])
SELECT 
           @NewStoreId
           ,StoreName
           ,StoreAddress1
           ,StoreAddress2
           ,StoreCity
           ,StoreState
           ,StoreZip
           ,BillAddress1
           ,BillAddress2
           ,BillCity
           ,BillState
           ,BillZip
           ,ShipAddress1
           ,ShipAddress2
           ,ShipCity
           ,ShipState
           ,ShipZip
           ,MaxCashBack
           ,AmtDaysNoMove
           ,ToleranceType
           ,ToleranceAmount
           ,ToleranceQtyType
           ,ToleranceQtyAmount
           ,ReceiveOption
           ,CanWriteGeneralLedger
           ,OrderSequence
           ,HandHeldDisplay
           ,LastSILFileNumber
           ,DefaultSILId
           ,DefaultSILDest
           ,AutoAcceptFCost
           ,AutoAcceptAllow
           ,AutoAcceptCompet
           ,AutoAcceptCostBreak
           ,AutoAcceptFPrice
           ,AutoAcceptFSPrice
           ,AllNewItems
           ,ItemStatus
           ,Pack
           ,SupplierSku
           ,AutoLowerUPC
           ,AutoUpperUPC
           ,VersionID
           ,SoftwareVersion
           ,PhysicalHostName
           ,ServiceEndpoint
           ,IbmPosIpAddr
           ,IbmPosFtpUid
           ,IbmPosFtpPwd
           ,IbmPosFtpTlogPath
           ,IbmPosFtpTlogFilespec
           ,ConnectString
FROM StoreConfig
WHERE StoreId = @OldStoreId", new { OldStoreId = oldStoreId, NewStoreId = newStoreId }, null, CN_TIMEOUT, CommandType.Text);
          } else
            _log.Warn(String.Format("Store number {0:g0} already found in system", newStoreId));
        }

        // Change table values from old to new
        Stopwatch sw = new Stopwatch();
        // Sources run in the order the list builder added them; a table listed twice with
        // different columns gets one pass per column.
        foreach(ChangeStoreNumberSource source in sources) {
          // Sources marked for truncation are emptied as a whole, whatever their store values,
          // instead of being updated.
          if(source.TruncateData) {
            _log.Info(String.Format("clearing {0}", source.TableName));
            // The table name is put straight into the SQL text, so it must be a valid table name
            // in this database or the statement fails and the finally block runs.
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendFormat(
            "TRUNCATE TABLE {0}",
            source.TableName);

            // The stopwatch is reset for each source, so every logged time covers one table only.
            sw.Reset();
            sw.Start();
            // TRUNCATE runs with the same 30-minute command timeout as the updates.
            Int32 rowCount = cn.Execute(sbSql.ToString(), null, null, CN_TIMEOUT, CommandType.Text);
            sw.Stop();
            _log.Debug(String.Format("     > {0:n0} Total Rows", rowCount));
            // Elapsed time is split into parts; 75,250 ms is logged as "0h 1m 15.250s".
            _log.Info(String.Format("     >> {0}h {1}m {2}.{3:00}s", sw.Elapsed.Hours, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));

          } else {
            // Each non-truncated source is one table and column pair; its matching rows are moved
            // to the new id in batches.
            _log.Info(String.Format("updating {0}.{1}", source.TableName, source.ColumnName));
            StringBuilder sbSql = new StringBuilder();
            // SQL Server 2000 (major version 8) cannot use TOP in an UPDATE, so its statement has
            // no limit in the text and uses SET ROWCOUNT below; every later version gets TOP.
            switch(serverVersion.Major) {
              case 8: {   //SQL 2000
                  // This format string leaves out {0}; for this version the batch limit comes from
                  // the SET ROWCOUNT statement instead.
                  sbSql.AppendFormat(
                    "UPDATE {1} SET {2} = {3:g0} WHERE {2} = {4:g0}",
                    BATCH_SIZE, source.TableName, source.ColumnName, newStoreId, oldStoreId);
                }
                break;

              default: {  //SQL 2005 & newer
                  // Example: table ProductPrice, column StoreId, old 12, new 34 gives "UPDATE TOP
                  // (100000) ProductPrice SET StoreId = 34 WHERE StoreId = 12".
                  sbSql.AppendFormat(
                    "UPDATE TOP ({0:g0}) {1} SET {2} = {3:g0} WHERE {2} = {4:g0}",
                    BATCH_SIZE, source.TableName, source.ColumnName, newStoreId, oldStoreId);
                }
                break;
            }

            sw.Reset();
            sw.Start();

            // The current count ends the loop; the total is cumulative for this table and is only
            // used for logging.
            Int32 rowsUpdatedCurrent = 0;
            Int32 rowsUpdatedTotal = 0;

            // SET ROWCOUNT is a session setting, so it applies to the following UPDATE statements
            // run on this same connection.
            if(serverVersion.Major == 8)
              cn.Execute(String.Format("SET ROWCOUNT {0}", BATCH_SIZE));

            // The loop ends because each updated row takes the new id and no longer matches the
            // WHERE clause. The last pass always returns 0, so a table with no matching rows costs
            // one statement.
            while(true) {
              rowsUpdatedCurrent = cn.Execute(sbSql.ToString(), null, null, CN_TIMEOUT, CommandType.Text);
              rowsUpdatedTotal += rowsUpdatedCurrent;
              if(rowsUpdatedCurrent == 0)
                break;

              // Logs the running total, so with 250,000 rows the lines read 100,000, 200,000 and
              // 250,000.
              _log.Debug(String.Format("     {0:n0} rows updated", rowsUpdatedTotal));
            }
            // ROWCOUNT 0 removes the limit, so later statements on this connection, such as the
            // StoreConfig delete, are not cut to 100,000 rows.
            if(serverVersion.Major == 8)
              cn.Execute("SET ROWCOUNT 0");

            sw.Stop();
            // Logged at Info, while the per-batch counts above go to Debug.
            _log.Info(String.Format("     >> {0}h {1}m {2}.{3:00}s", sw.Elapsed.Hours, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
          }
        }

        // Same flag as for the copy: skipped only for a Store whose old StoreConfig row was
        // missing.
        if(oldStoreConfig) {
          _log.Info(String.Format("Delete old StoreConfig [{0:g0}]", oldStoreId));
          // Runs after every source has moved, so no listed table still refers to the old id when
          // its StoreConfig row disappears.
          cn.Execute(@"DELETE FROM StoreConfig WHERE StoreId = @StoreId", new { StoreId = oldStoreId }, null, CN_TIMEOUT, CommandType.Text);
        }
      } finally {
        // Enable triggers and constraints
        DbTriggerUtils.EnableTriggersConstraintsForStoreNumberChange(_log, cn, storeType, connType);
      }
    }

    /// <summary>
    /// Changes a CydeRexDw warehouse: copies the store_dim row to the new key, processes the
    /// sources the same way CydeRexDb does, then deletes the old store_dim row. This last step has
    /// no flag and always runs, unlike the StoreConfig delete.
    /// </summary>
    private static void CydeRexDwDb(SqlConnection cn, List<ChangeStoreNumberSource> sources, Int16 oldStoreId, Int16 newStoreId, StoreType storeType) {
      Version serverVersion = new Version(cn.ServerVersion);
      _log.Debug(String.Format("Handle CydeRexDw database [SQL Version: {0}]", serverVersion));

      try {
        // Paired with the Enable call in the finally block, as in CydeRexDb.
        DbTriggerUtils.DisableTriggersConstraintsForStoreNumberChange(_log, cn, storeType, ConnectionType.CydeRexDw);

        // Duplicate row
        _log.Info(String.Format("Insert new store_dim [{0:g0}]", newStoreId));
        // Query<dynamic> returns untyped rows; only whether a row exists for the new store_key is
        // used.
        dynamic storeDim = (from sd in cn.Query<dynamic>(@"SELECT * FROM store_dim WHERE store_key = @StoreId", new { StoreId = newStoreId }) select sd).FirstOrDefault();
        if(storeDim == null) {
          // The new row gets the new id in store_key, store_id and pharmacy_store_number; the
          // other columns are copied from the old row, and nothing is inserted if the old key is
          // missing.
          cn.Execute(@"
INSERT INTO [store_dim]
           ([store_key]
           ,[store_id]
           ,[short_name]
           ,[long_name]
           ,[opening_date_key]
           ,[tlog_sales_date_offset]
           ,[pharmacy_store_number]
           ,[weather_airport_code]
           ,[store_group])
SELECT
           @NewStoreId
           ,@NewStoreId
           ,short_name
           ,long_name
           ,opening_date_key
           ,tlog_sales_date_offset
           ,@NewStoreId
           ,weather_airport_code
           ,store_group
FROM store_dim 
WHERE store_key = @OldStoreId", new { OldStoreId = oldStoreId, NewStoreId = newStoreId }, null, CN_TIMEOUT, CommandType.Text);
        } else
          _log.Warn(String.Format("Store number {0:g0} already found in system", newStoreId));

        // Change table values from old to new
        Stopwatch sw = new Stopwatch();
        // Same per-source steps as in CydeRexDb: truncate marked tables, otherwise update in
        // batches of BATCH_SIZE.
        foreach(ChangeStoreNumberSource source in sources) {
          if(source.TruncateData) {
            _log.Info(String.Format("clearing {0}", source.TableName));
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendFormat(
            "TRUNCATE TABLE {0}",
            source.TableName);

            sw.Reset();
            sw.Start();
            // The table is emptied whatever its store values; the stopwatch times this one
            // statement.
            Int32 rowCount = cn.Execute(sbSql.ToString(), null, null, CN_TIMEOUT, CommandType.Text);
            sw.Stop();
            _log.Debug(String.Format("     > {0:n0} Total Rows", rowCount));
            _log.Info(String.Format("     >> {0}h {1}m {2}.{3:00}s", sw.Elapsed.Hours, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));

          } else {
            _log.Info(String.Format("updating {0}.{1}", source.TableName, source.ColumnName));
            StringBuilder sbSql = new StringBuilder();
            // Major version 8 uses an UPDATE with no TOP plus SET ROWCOUNT; every other version
            // gets UPDATE TOP (100000).
            switch(serverVersion.Major) {
              case 8: {   //SQL 2000
                  sbSql.AppendFormat(
                    "UPDATE {1} SET {2} = {3:g0} WHERE {2} = {4:g0}",
                    BATCH_SIZE, source.TableName, source.ColumnName, newStoreId, oldStoreId);
                }
                break;

              default: {  //SQL 2005 & newer
                  sbSql.AppendFormat(
                    "UPDATE TOP ({0:g0}) {1} SET {2} = {3:g0} WHERE {2} = {4:g0}",
                    BATCH_SIZE, source.TableName, source.ColumnName, newStoreId, oldStoreId);
                }
                break;
            }

            sw.Reset();
            sw.Start();

            Int32 rowsUpdatedCurrent = 0;
            Int32 rowsUpdatedTotal = 0;

            // Limits each following UPDATE on this connection to BATCH_SIZE rows for SQL Server
            // 2000.
            if(serverVersion.Major == 8)
              cn.Execute(String.Format("SET ROWCOUNT {0}", BATCH_SIZE));

            // Ends when an UPDATE changes no rows; updated rows carry the new id and no longer
            // match the WHERE clause.
            while(true) {
              rowsUpdatedCurrent = cn.Execute(sbSql.ToString(), null, null, CN_TIMEOUT, CommandType.Text);
              rowsUpdatedTotal += rowsUpdatedCurrent;
              if(rowsUpdatedCurrent == 0)
                break;

              _log.Debug(String.Format("     {0:n0} rows updated", rowsUpdatedTotal));
            }
            // Removes the row limit again so the store_dim delete and later statements are not
            // capped.
            if(serverVersion.Major == 8)
              cn.Execute("SET ROWCOUNT 0");

            sw.Stop();
            _log.Info(String.Format("     >> {0}h {1}m {2}.{3:00}s", sw.Elapsed.Hours, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
          }
        }

        _log.Info(String.Format("Delete old store_dim [{0:g0}]", oldStoreId));
        // Deletes the old store_dim row after all warehouse tables have moved to the new key.
        cn.Execute(@"DELETE FROM store_dim WHERE store_key = @StoreId", new { StoreId = oldStoreId }, null, CN_TIMEOUT, CommandType.Text);
      } finally {
        // Enable triggers and constraints
        _log.Info("Enable triggers and constraints");
        // Runs even when a step above throws, so triggers and constraints on the warehouse are
        // turned back on.
        DbTriggerUtils.EnableTriggersConstraintsForStoreNumberChange(_log, cn, storeType, ConnectionType.CydeRexDw);
      }
    }

    /// <summary>
    /// Builds the list of table and column pairs to change for one database. Any CydeRexDw
    /// connection gets the warehouse list whatever the store type; otherwise the list depends on
    /// the StoreType and connection pair, and a pair not covered returns an empty list.
    /// </summary>
    private static List<ChangeStoreNumberSource> GetDataSourcesByStoreTypeConnectionType(StoreType storeType, ConnectionType connType) {
      List<ChangeStoreNumberSource> sources = new List<ChangeStoreNumberSource>();
      // Tested before any store type, so ChainStore and HeadQuarters warehouses get exactly the
      // same list.
      if(connType == ConnectionType.CydeRexDw) {
        // Set store_key
        sources.Add(new ChangeStoreNumberSource("audit_dupe_primary", "storeid"));
        sources.Add(new ChangeStoreNumberSource("audit_not_on_file", "store_key"));
        sources.Add(new ChangeStoreNumberSource("audit_sales_adjustment", "store_key"));
        sources.Add(new ChangeStoreNumberSource("Batch", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("batch_detail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("batches", "storeid"));
        sources.Add(new ChangeStoreNumberSource("BatchItem", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("daily_backroom_inventory_fact", "store_key"));
        sources.Add(new ChangeStoreNumberSource("daily_bucket_sales", "store_key"));
        sources.Add(new ChangeStoreNumberSource("daily_department_sales", "store_key"));
        sources.Add(new ChangeStoreNumberSource("daily_group_counts", "store_key"));
        sources.Add(new ChangeStoreNumberSource("daily_group_sales", "store_key"));

        // Get table names for daily_sales_fact table
        using(SqlConnection cn = Shared.Biz.Utils.NewConnection(ConnectionType.CydeRexDw)) {
          // Lists user tables (type 'U') in name order. In LIKE, '_' matches any one character, so
          // names such as daily_sales_factX1 also match and would be added with store_key.
          var tables = cn.Query<String>("select name from sysobjects where type = 'U' and name like 'daily_sales_fact_%' order by name").ToList();
          foreach(String table in tables) {
            switch(table) {
              // The two staging tables are skipped here because they are added by name below, one
              // of them with its own column, store_id.
              case "daily_sales_fact_staging":
              case "daily_sales_fact_staging2":
                // do not need to update these tables
                break;

              default:
                sources.Add(new ChangeStoreNumberSource(table, "store_key"));
                break;
            }
          }
        }

        // This staging table uses store_id rather than store_key, so it cannot take the default
        // case above.
        sources.Add(new ChangeStoreNumberSource("daily_sales_fact_staging", "store_id"));
        sources.Add(new ChangeStoreNumberSource("daily_sales_fact_staging2", "store_key"));
        sources.Add(new ChangeStoreNumberSource("daily_subdepartment_sales", "store_key"));
        sources.Add(new ChangeStoreNumberSource("daily_total_store_counts", "store_key"));
        sources.Add(new ChangeStoreNumberSource("dept_customer_count", "store_key"));
        sources.Add(new ChangeStoreNumberSource("dept_item_count", "store_key"));
        sources.Add(new ChangeStoreNumberSource("dupe_primary", "storeid"));
        sources.Add(new ChangeStoreNumberSource("event_calendar_dim", "store_key"));
        sources.Add(new ChangeStoreNumberSource("group_customer_count", "store_key"));
        sources.Add(new ChangeStoreNumberSource("group_item_count", "store_key"));
        sources.Add(new ChangeStoreNumberSource("hourly_department_sales_fact", "store_key"));
        sources.Add(new ChangeStoreNumberSource("item_not_in_db_history", "store_key"));
        sources.Add(new ChangeStoreNumberSource("item_selling_dept_history", "store_key"));
        sources.Add(new ChangeStoreNumberSource("LaborBudgetHourlyHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("LaborBudgetSalary", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("LaborClockItem", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("LaborScheduleItem", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location", "store_key"));
        sources.Add(new ChangeStoreNumberSource("location_group", "store_key"));
        sources.Add(new ChangeStoreNumberSource("location_item", "store_key"));
        sources.Add(new ChangeStoreNumberSource("lowbatch1", "storeid"));
        sources.Add(new ChangeStoreNumberSource("lowbatch2", "storeid"));
        sources.Add(new ChangeStoreNumberSource("maint_staging_location", "store_key"));
        sources.Add(new ChangeStoreNumberSource("maint_staging_location_group", "store_key"));
        sources.Add(new ChangeStoreNumberSource("maint_staging_location_item", "store_key"));
        sources.Add(new ChangeStoreNumberSource("maint_staging_message_log", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("maint_staging_realtime_sales_summary", "store_key"));
        sources.Add(new ChangeStoreNumberSource("mss_dupes", "storeid"));
        sources.Add(new ChangeStoreNumberSource("pos_subdepartment_totals", "store_key"));
        sources.Add(new ChangeStoreNumberSource("price_audit_detail_fact", "store_key"));
        sources.Add(new ChangeStoreNumberSource("price_audit_detail_staging", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("price_audit_detail_staging_temp", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("product_store_dim", "store_key"));
        sources.Add(new ChangeStoreNumberSource("product_store_dim_checksum", "store_key"));
        sources.Add(new ChangeStoreNumberSource("product_store_dim_history", "store_key"));
        sources.Add(new ChangeStoreNumberSource("product_store_dim_temp", "store_key"));
        sources.Add(new ChangeStoreNumberSource("product_store_dim_temp_checksum", "store_key"));
        sources.Add(new ChangeStoreNumberSource("productprice_temp", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductSalesStatistic", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("purchase_header_dimension", "store_key"));
        sources.Add(new ChangeStoreNumberSource("purchase_header_staging", "store_key"));
        sources.Add(new ChangeStoreNumberSource("purchase_header_temp", "store_key"));
        sources.Add(new ChangeStoreNumberSource("purchase_line_fact", "store_key"));
        sources.Add(new ChangeStoreNumberSource("purchase_line_staging", "store_key"));
        // The entries with a third argument of true are the raw_ and maint_staging_ tables; the
        // loops truncate any source whose TruncateData is set rather than updating it.
        sources.Add(new ChangeStoreNumberSource("raw_AllowanceBatchDetail", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("raw_AllowanceBatchHeader", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("raw_MultiStoreSupplier", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("raw_ProductBatchHeader", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("raw_ProductBatchStore", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("raw_ProductPriceCurrent", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("raw_ProductPriceNormal", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("raw_ProductStore", "StoreId", true));
        // A table with two store columns is listed once per column, so each column gets its own
        // batch loop.
        sources.Add(new ChangeStoreNumberSource("raw_ReceiveDetail", "EmployeeStoreId"));
        sources.Add(new ChangeStoreNumberSource("raw_ReceiveDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("raw_ReceiveHeader", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("raw_ReceiveHeader", "OrderStoreId"));
        sources.Add(new ChangeStoreNumberSource("raw_Register4680", "StoreID", true));
        sources.Add(new ChangeStoreNumberSource("raw_ReturnDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("raw_ReturnDetail", "EmployeeStoreId"));
        sources.Add(new ChangeStoreNumberSource("raw_StoreConfig", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("realtime_sales_summary", "store_key"));
        sources.Add(new ChangeStoreNumberSource("realtime_sales_summary_staging", "store_key"));
        sources.Add(new ChangeStoreNumberSource("rx_count_import", "store_key"));
        sources.Add(new ChangeStoreNumberSource("rx_rollup_temp_dept", "store_key"));
        sources.Add(new ChangeStoreNumberSource("rx_rollup_temp_group", "store_key"));
        sources.Add(new ChangeStoreNumberSource("rx_rollup_temp_store", "store_key"));
        sources.Add(new ChangeStoreNumberSource("rx_rollup_temp_subdept", "store_key"));
        sources.Add(new ChangeStoreNumberSource("s3_message_log", "store_id"));
        sources.Add(new ChangeStoreNumberSource("script_count_staging", "store_key"));
        sources.Add(new ChangeStoreNumberSource("script_count_staging_hist", "store_key"));
        sources.Add(new ChangeStoreNumberSource("store_customer_count", "store_key"));
        sources.Add(new ChangeStoreNumberSource("store_item_count", "store_key"));
        sources.Add(new ChangeStoreNumberSource("temp_price", "storeid"));
        sources.Add(new ChangeStoreNumberSource("temp_tlog_temp_costs", "store_key"));
        sources.Add(new ChangeStoreNumberSource("tlog_history", "store_key"));
        sources.Add(new ChangeStoreNumberSource("tlog_temp_costs", "store_key"));
        sources.Add(new ChangeStoreNumberSource("weather_history", "store_key"));
        sources.Add(new ChangeStoreNumberSource("weekly_group_sales", "store_key"));
        sources.Add(new ChangeStoreNumberSource("weekly_sales_summary", "store_key"));

      } else if(storeType == StoreType.HeadQuarters && connType == ConnectionType.CydeRex) {
        sources.Add(new ChangeStoreNumberSource("AllowanceBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("AllowanceBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("Audit", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("AuditProductPrice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("Batch", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("BatchItem", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("C3OfferSubmission", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("CompetitivePrice", "Storeid"));
        sources.Add(new ChangeStoreNumberSource("CostBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("CostBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("DeletedProductBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("DeletedProductBatchStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("EntryLevelAvgMovement", "Storeid"));
        sources.Add(new ChangeStoreNumberSource("location", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location_group", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location_item", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("MsrpBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("MsrpBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("MultiStoreSupplier", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("OrderGuideStatistics", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductAudit", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchDetailStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductPrice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductSalesStatistic", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("realtime_sales_summary", "store_key"));
        sources.Add(new ChangeStoreNumberSource("ReceiveDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("ReceiveHeader", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("Register4680", "StoreID"));
        sources.Add(new ChangeStoreNumberSource("ReturnDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("SupplierSchedule", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("SystemParameter", "storeid"));
        sources.Add(new ChangeStoreNumberSource("WorkAreaChangeItemStore", "StoreId"));

      } else if(storeType == StoreType.Store && connType == ConnectionType.CydeRex) {
        sources.Add(new ChangeStoreNumberSource("AllowanceBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("AllowanceBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("Audit", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("AuditProductPrice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("Batch", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("BatchItem", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("C3OfferSubmission", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_price_audit_detail_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_productbatchheader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_productbatchheader_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_productprice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_productprice_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_productstore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_productstore_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_realtime_sales_summary", "store_key"));
        sources.Add(new ChangeStoreNumberSource("changes_realtime_sales_summary_process", "store_key"));
        sources.Add(new ChangeStoreNumberSource("changes_receiveheader", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_receiveheader_process", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_register4680", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_register4680_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("CompetitivePrice", "Storeid"));
        sources.Add(new ChangeStoreNumberSource("CostBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("CostBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("DeletedProductBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("DeletedProductBatchStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("EntryLevelAvgMovement", "Storeid"));
        sources.Add(new ChangeStoreNumberSource("location", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location_group", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location_item", "StoreId"));
        // The maint_staging_ entries here all pass true, matching the raw_ tables in the warehouse
        // list.
        sources.Add(new ChangeStoreNumberSource("maint_staging_allowancebatchdetail", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_allowancebatchheader", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_competitiveprice", "Storeid", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_costbatchdetail", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_costbatchheader", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_multistoresupplier", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productaudit", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productbatchheader", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productbatchstore", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productprice", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productstore", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_register4680", "StoreID", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_supplierschedule", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("MsrpBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("MsrpBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("MultiStoreSupplier", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("OrderGuideStatistics", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductAudit", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchDetailStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductPrice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductSalesStatistic", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("realtime_sales_summary", "store_key"));
        sources.Add(new ChangeStoreNumberSource("ReceiveDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("ReceiveHeader", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("Register4680", "StoreID"));
        sources.Add(new ChangeStoreNumberSource("ReturnDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("storeexport_price_audit_detail_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("storeexport_productbatchheader_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("storeexport_productprice_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("storeexport_productstore_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("storeexport_realtime_sales_summary_keys", "store_key"));
        sources.Add(new ChangeStoreNumberSource("storeexport_receiveheader_keys", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("storeexport_register4680_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("SupplierSchedule", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("SystemParameter", "storeid"));
        sources.Add(new ChangeStoreNumberSource("WorkAreaChangeItemStore", "StoreId"));

      } else if(storeType == StoreType.ChainStore && connType == ConnectionType.CydeRexHq) {
        sources.Add(new ChangeStoreNumberSource("AllowanceBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("AllowanceBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("Audit", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("AuditInventoryCost", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("AuditProductPrice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("Batch", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("BatchItem", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("C3OfferSubmission", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_competitiveprice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_competitiveprice_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_pricebatch", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_pricebatch_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_supplierschedule", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("changes_supplierschedule_process", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("CompetitivePrice", "Storeid"));
        sources.Add(new ChangeStoreNumberSource("CostBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("CostBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("DeletedProductBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("DeletedProductBatchStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("EntryLevelAvgMovement", "Storeid"));
        sources.Add(new ChangeStoreNumberSource("hqexport_allowancebatch_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("hqexport_competitiveprice_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("hqexport_costbatch_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("hqexport_pricebatch_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("hqexport_product_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("hqexport_supplierschedule_keys", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location_group", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("location_item", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("maint_staging_price_audit_detail", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productbatchheader", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productbatchstore", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productprice", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_productstore", "StoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_receivedetail", "ReceiveStoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_receiveheader", "ReceiveStoreId", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_register4680", "StoreID", true));
        sources.Add(new ChangeStoreNumberSource("maint_staging_returndetail", "ReceiveStoreId", true));
        sources.Add(new ChangeStoreNumberSource("MsrpBatchDetail", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("MsrpBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("MultiStoreSupplier", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("OrderGuideStatistics", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("price_audit_detail", "Storeid"));
        sources.Add(new ChangeStoreNumberSource("ProductAudit", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchHeader", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductBatchDetailStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductPrice", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductSalesStatistic", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("ProductStore", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("realtime_sales_summary", "store_key"));
        sources.Add(new ChangeStoreNumberSource("ReceiveDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("ReceiveHeader", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("Register4680", "StoreID"));
        sources.Add(new ChangeStoreNumberSource("ReturnDetail", "ReceiveStoreId"));
        sources.Add(new ChangeStoreNumberSource("SupplierSchedule", "StoreId"));
        sources.Add(new ChangeStoreNumberSource("SystemParameter", "storeid"));
        sources.Add(new ChangeStoreNumberSource("WorkAreaChangeItemStore", "StoreId"));
      }

      // With no matching branch the list is empty; the handler still copies and deletes the parent
      // store row but changes no other table.
      return sources;
    }

    /// <summary>
    /// Builds the usage text in memory and sends it to the log instead of the console.
    /// </summary>
    private static void ShowUsage() {
      StringBuilder sb = new StringBuilder();

      sb.AppendLine("");
      sb.AppendLine("======================================================");
      sb.AppendLine("USAGE:");
      // Shows the two required switches; they match the "oid" and "nid" keys that DoWork looks up.
      sb.AppendLine("\tChangeStoreId.exe -oid {Old Store Number} -nid {New Store Number}");
      sb.AppendLine("======================================================");
      sb.AppendLine("");

      // Logged at Debug level, so it is only visible where the logging setup lets Debug messages
      // through.
      _log.Debug(sb.ToString());
    }

  }
}
