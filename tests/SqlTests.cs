/*
 * Checks Sql's reads, writes and key handling against real SQLite files. The constructor builds a
 * fresh keyed pair of databases for each test, and Dispose removes them. The private Execute sets
 * up rows and checks results through its own short-lived connection, separate from Sql. Changing
 * the working directory is what lets the relative Data paths reach each test's own files.
 */
namespace BullionCoinCounter.Tests
{
    using System;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using Xunit;

    /// <summary>
    /// Each test runs in a new folder, made the working directory, whose Data/System.db and
    /// Data/User.db are made from the project's own schema and keyed with the password that Sql
    /// opens them with. Sql shares static connections, so the tests run one at a time.
    /// </summary>
    public class SqlTests : IDisposable
    {
        private const string password = ";Password=<db-password>";
        private readonly string strOldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// A random name under the temp folder gives each test instance its own folder.
        /// </summary>
        private readonly string strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SqlTests()
        {
            Directory.CreateDirectory(Path.Combine(strFolder, "Data"));
            Environment.CurrentDirectory = strFolder;
            foreach (string strName in new[] { "System", "User" })
            {
                // The schema scripts are read from the test's build output, not from the working
                // directory. Appending the password keys each file as the connection creates it.
                Execute("Data/" + strName + ".db" + password, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", strName + ".sql")));
            }
        }

        public void Dispose()
        {
            // The old working directory is restored before the folder is deleted.
            Environment.CurrentDirectory = strOldDirectory;
            Directory.Delete(strFolder, true);
        }

        /// <summary>
        /// Returns the first column of the first row, which SQLite gives as a long for integers.
        /// For inserts it returns null, which callers ignore. A path given without the password
        /// opens the file unkeyed.
        /// </summary>
        private static object Execute(string strConnection, string strCommand)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + strConnection))
            {
                connection.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(strCommand, connection))
                {
                    return cmd.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void UpdateAmountReplacesTheAmountOfTheSameCoin()
        {
            // The second call must replace the first, leaving one row for coin 1 that holds 5, not
            // two rows or 8.
            Sql.UpdateAmount(1, 3);
            Sql.UpdateAmount(1, 5);

            Assert.Equal(1L, Execute("Data/User.db" + password, "SELECT COUNT(*) FROM BullionCounter"));
            Assert.Equal(5L, Execute("Data/User.db" + password, "SELECT Amount FROM BullionCounter WHERE CoinID = 1"));
        }

        [Fact]
        public void GetDataSetCoinsReadsTheUserDatabase()
        {
            Execute("Data/User.db" + password, "INSERT INTO BullionCounter (CoinID, Amount) VALUES (2, 7)");

            // The query names BullionCounter without USERDB, so GetDataSetCoins must run against
            // the user database itself.
            DataTable table = Sql.GetDataSetCoins("SELECT CoinID, Amount FROM BullionCounter").Tables[0];

            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(7L, table.Rows[0]["Amount"]);
        }

        [Fact]
        public void GetDataSetJoinsTheCatalogueWithTheUserHoldings()
        {
            Execute("Data/User.db" + password, "INSERT INTO BullionCounter (CoinID, Amount) VALUES (3, 4)");

            // Coin 3 is Silver in the catalogue, so the single joined row pairs Silver with the
            // amount of 4 stored in the user file.
            DataTable table = Sql.GetDataSet("SELECT a.Metal, b.Amount FROM BullionCoins a INNER JOIN USERDB.BullionCounter b ON a.ID = b.CoinID").Tables[0];

            Assert.Equal(1, table.Rows.Count);
            Assert.Equal("Silver", table.Rows[0]["Metal"]);
            Assert.Equal(4L, table.Rows[0]["Amount"]);
        }

        [Fact]
        public void GetSimpleRecordsReturnsEachDistinctValueThatGetRecordCountCounts()
        {
            string[] strMetals = Sql.GetSimpleRecords("Metal");

            // The array is sorted because only its contents are checked, not the order
            // GetSimpleRecords returns.
            Assert.Equal(4, Sql.GetRecordCount("Metal"));
            Array.Sort(strMetals);
            Assert.Equal(new[] { "Gold", "Palladium", "Platinum", "Silver" }, strMetals);
        }

        [Fact]
        public void GetMetalPriceTakesTheNewestPriceAboveZero()
        {
            // The latest row holds 0, so the price must come from the row before it, 2600. Silver
            // has no price row and gives 0.
            Execute("Data/System.db" + password, "INSERT INTO MetalPrice (Date, Gold) VALUES ('2026-10-01', 2500), ('2026-11-01', 2600), ('2026-12-01', 0)");

            Assert.Equal(2600.0, Sql.GetMetalPrice("Gold"));
            Assert.Equal(0.0, Sql.GetMetalPrice("Silver"));
        }

        [Fact]
        public void GetTotalAmountSumsAmountTimesContentForOneMetal()
        {
            // Coin 1 is 1 oz of Gold (the password test gets 3.0 from 3 coins), so it gives 3, and
            // the 2 of coin 2 add the other 1. Coin 3 is Silver and adds nothing. Platinum has no
            // holdings and must sum to 0.
            Execute("Data/User.db" + password, "INSERT INTO BullionCounter (CoinID, Amount) VALUES (1, 3), (2, 2), (3, 10)");

            Assert.Equal(4.0, Sql.GetTotalAmount("Gold"));
            Assert.Equal(0.0, Sql.GetTotalAmount("Platinum"));
        }

        [Fact]
        public void AddPasswordKeysBothFilesForSqlToOpen()
        {
            // The files are first unkeyed through Sql's keyed connections. Sql's static
            // connections are then swapped for plain ones so AddPassword can open the unkeyed
            // files. The finally block restores the keyed connections even if AddPassword throws.
            Sql.RemovePassword();
            SQLiteConnection sqlSystem = Sql.sqlSystem;
            SQLiteConnection sqlUser = Sql.sqlUser;
            Sql.sqlSystem = new SQLiteConnection("Data Source=Data/System.db");
            Sql.sqlUser = new SQLiteConnection("Data Source=Data/User.db");
            try
            {
                Sql.AddPassword();
            }
            finally
            {
                Sql.sqlSystem = sqlSystem;
                Sql.sqlUser = sqlUser;
            }

            // Without the password neither file opens, yet Sql's restored connections still write
            // and read, so both files carry Sql's own password.
            Assert.Throws<SQLiteException>(() => Execute("Data/System.db", "SELECT COUNT(*) FROM sqlite_master"));
            Assert.Throws<SQLiteException>(() => Execute("Data/User.db", "SELECT COUNT(*) FROM sqlite_master"));
            Sql.UpdateAmount(1, 3);
            Assert.Equal(3.0, Sql.GetTotalAmount("Gold"));
        }

        [Fact]
        public void RemovePasswordTakesTheKeyOffBothFiles()
        {
            Sql.RemovePassword();

            // With the key off, a plain connection can read each schema: System holds two schema
            // objects and User holds one.
            Assert.Equal(2L, Execute("Data/System.db", "SELECT COUNT(*) FROM sqlite_master"));
            Assert.Equal(1L, Execute("Data/User.db", "SELECT COUNT(*) FROM sqlite_master"));
        }
    }
}
