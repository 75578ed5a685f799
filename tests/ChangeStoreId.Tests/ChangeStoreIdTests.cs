/*
 * End-to-end tests of the ChangeStoreId tool. Each test builds a Site, seeds its SQLite databases
 * directly, and runs the tool through dotnet. It then checks the exit code, the console output and
 * the rows left behind. Most runs move store 1 to store 2, with store 9 seeded beside it as a
 * store that must keep its values. The store type given to Site decides which databases are
 * expected to change.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;

// each run of the tool takes its mutex
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CydeRex.Tests {
  public class ChangeStoreIdTests {

    /// <summary>
    /// Tests compare the whole text of this row, so element names, their order and the lack of an
    /// XML declaration all count.
    /// </summary>
    const String Settings = "SELECT prop_set_value FROM SystemPropertySet WHERE prop_set_name = 'CydeRex.Settings.Shared'";
    /// <summary>
    /// Gives one "id name" pair per row, joined by commas; with no rows group_concat yields NULL,
    /// which Sql returns as an empty string.
    /// </summary>
    const String StoreConfig = "SELECT group_concat(StoreId || ' ' || StoreName) FROM StoreConfig";

    static readonly String[] Change = { "-oid", "1", "-nid", "2" };

    static Boolean MaintStaging(String table) {
      return table.StartsWith("maint_staging_");
    }

    [Theory]
    [InlineData("", "Missing Parameter(s)", true)]
    [InlineData("-oid 1", "Missing Parameter(s)", true)]
    [InlineData("-oid x -nid 2", "Invalid Parameter Old Store Id(oid): x", false)]
    [InlineData("-oid 3 -nid 3", "Invalid Parameters:  Old Store Id(oid): 3; New Store Id(nid): 3", false)]
    public void WrongArgumentsAreLoggedWithoutOpeningADatabase(String args, String error, Boolean usage) {
      using(Site site = new Site("Store", false)) {
        var run = site.Run(args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal(0, run.ExitCode);
        Assert.Contains(error, run.Output);
        Assert.Equal(usage, run.Output.Contains("USAGE:"));
      }
    }

    [Fact]
    public void StoreMovesCydeRex() {
      using(Site site = new Site("Store")) {
        site.Sql("CydeRex", "INSERT INTO StoreConfig (StoreId, StoreName) VALUES (1, 'Main')");
        site.SeedTables("CydeRex", 1);
        site.SeedTables("CydeRex", 9);
        // This trigger aborts any update of ProductStore, so the run can only succeed if the
        // trigger is out of the way during the change; the check below requires it to exist again
        // afterwards.
        site.Sql("CydeRex", "CREATE TRIGGER no_update BEFORE UPDATE ON ProductStore BEGIN SELECT RAISE(ABORT, 'trigger fired'); END");

        Assert.Equal(0, site.Run(Change).ExitCode);
        Assert.Equal("2 Main", site.Sql("CydeRex", StoreConfig));
        site.AssertMoved("CydeRex", MaintStaging);
        Assert.Equal("1", site.Sql("CydeRex", "SELECT count(*) FROM sqlite_master WHERE name = 'no_update'"));
        Assert.Equal("<Shared><StoreNumber>2</StoreNumber></Shared>", site.Sql("CydeRex", Settings));
      }
    }

    [Fact]
    public void HeadQuartersMovesCydeRexAndCydeRexDw() {
      using(Site site = new Site("HeadQuarters")) {
        site.Sql("CydeRex", "INSERT INTO StoreConfig (StoreId, StoreName) VALUES (1, 'Main'); INSERT INTO ProductStore VALUES (1), (9)");
        // daily_sales_fact_2024 is created here rather than by the schema, yet SeedTables and
        // AssertMoved read sqlite_master, so it is seeded and checked like the others.
        site.Sql("CydeRexDw", "INSERT INTO store_dim (store_key, store_id, short_name, pharmacy_store_number) VALUES (1, 1, 'Main', 1); CREATE TABLE daily_sales_fact_2024 (store_key smallint)");
        site.SeedTables("CydeRexDw", 1);
        site.SeedTables("CydeRexDw", 9);

        Assert.Equal(0, site.Run(Change).ExitCode);
        Assert.Equal("2 Main", site.Sql("CydeRex", StoreConfig));
        Assert.Equal("2,9", site.Sql("CydeRex", "SELECT group_concat(StoreId) FROM (SELECT StoreId FROM ProductStore ORDER BY 1)"));
        Assert.Equal("2 2 2 Main", site.Sql("CydeRexDw", "SELECT group_concat(store_key || ' ' || store_id || ' ' || pharmacy_store_number || ' ' || short_name) FROM store_dim"));
        // These four raw_ tables must hold 2 and 9; every other raw_ table must end up empty.
        String[] updatedRaw = { "raw_ReceiveDetail", "raw_ReceiveHeader", "raw_ReturnDetail", "raw_StoreConfig" };
        site.AssertMoved("CydeRexDw", table => table.StartsWith("raw_") && !updatedRaw.Contains(table));
        Assert.Equal("<Shared><StoreNumber>2</StoreNumber></Shared>", site.Sql("CydeRex", Settings));
      }
    }

    /// <summary>
    /// With POS, store_dim and tlog_history in CydeRexDw move to 2 and the saved StoreNumber
    /// becomes 0. With HQ, they keep 1 and StoreNumber becomes 2. CydeRexHq moves in both cases.
    /// </summary>
    [Theory]
    [InlineData("POS", true)]
    [InlineData("HQ", false)]
    public void ChainStoreMovesCydeRexHqAndCydeRexDwOfAChainStore(String softwareVersion, Boolean chainStore) {
      using(Site site = new Site("ChainStore")) {
        site.Sql("CydeRexHq", "INSERT INTO StoreConfig (StoreId, StoreName, SoftwareVersion) VALUES (1, 'Main', '" + softwareVersion + "')");
        site.SeedTables("CydeRexHq", 1);
        site.SeedTables("CydeRexHq", 9);
        site.Sql("CydeRexDw", "INSERT INTO store_dim (store_key, store_id) VALUES (1, 1); INSERT INTO tlog_history VALUES (1)");

        Assert.Equal(0, site.Run(Change).ExitCode);
        Assert.Equal("2 Main", site.Sql("CydeRexHq", StoreConfig));
        site.AssertMoved("CydeRexHq", MaintStaging);
        String dw = chainStore ? "2" : "1";
        Assert.Equal(dw + " " + dw, site.Sql("CydeRexDw", "SELECT group_concat(store_key) || ' ' || (SELECT group_concat(store_key) FROM tlog_history) FROM store_dim"));
        Assert.Equal("<Shared><StoreNumber>" + (chainStore ? "0" : "2") + "</StoreNumber></Shared>", site.Sql("CydeRex", Settings));
      }
    }

    [Fact]
    public void StoreWithoutStoreConfigMovesRowsAndAddsNoStoreConfig() {
      using(Site site = new Site("Store")) {
        site.Sql("CydeRex", "INSERT INTO ProductStore VALUES (1)");

        Assert.Equal(0, site.Run(Change).ExitCode);
        Assert.Equal("", site.Sql("CydeRex", StoreConfig));
        Assert.Equal("2", site.Sql("CydeRex", "SELECT group_concat(StoreId) FROM ProductStore"));
      }
    }

    [Fact]
    public void NewNumberWithAStoreConfigIsWarnedAndKept() {
      using(Site site = new Site("Store")) {
        site.Sql("CydeRex", "INSERT INTO StoreConfig (StoreId, StoreName) VALUES (1, 'Old'), (2, 'New')");

        // The exit code is not asserted; afterward StoreConfig holds only row 2, still named New,
        // and the old row 1 is gone.
        var run = site.Run(Change);
        Assert.Contains("WARN Store number 2 already found in system", run.Output);
        Assert.Equal("2 New", site.Sql("CydeRex", StoreConfig));
      }
    }

    [Fact]
    public void SecondInstanceChangesNothing() {
      // The mutex is created already owned by this thread, so the tool sees another instance; the
      // same thread releases it before disposal.
      using(Site site = new Site("Store"))
      using(Mutex mutex = new Mutex(true, "Global\\ChangeStoreId")) {
        site.Sql("CydeRex", "INSERT INTO StoreConfig (StoreId, StoreName) VALUES (1, 'Main')");

        Assert.Contains("ChangeStoreId is already running", site.Run(Change).Output);
        Assert.Equal("1 Main", site.Sql("CydeRex", StoreConfig));
        mutex.ReleaseMutex();
      }
    }

    [Theory]
    [InlineData("Store", "CydeRex", "ProductStore", "StoreConfig")]
    [InlineData("HeadQuarters", "CydeRexDw", "Batch", "store_dim")]
    public void DatabaseErrorIsLoggedWithANonZeroExitCodeAndTriggersEnabledAgain(String storeType, String db, String table, String triggered) {
      using(Site site = new Site(storeType)) {
        site.Sql(db, "DROP TABLE " + table + "; CREATE TRIGGER kept AFTER INSERT ON " + triggered + " BEGIN SELECT 1; END");

        var run = site.Run(Change);
        Assert.Equal(1, run.ExitCode);
        Assert.Contains("no such table: " + table, run.Output);
        Assert.Equal("1", site.Sql(db, "SELECT count(*) FROM sqlite_master WHERE name = 'kept'"));
      }
    }
  }
}
