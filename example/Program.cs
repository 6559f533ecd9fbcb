/*
 * Sets up and drives the bullion counter from the command line. It creates any missing database
 * from the schema file beside it, then applies each argument as either a coin amount or a metal
 * price, then prints the holdings and each metal's value. All database work goes through Sql's
 * shared connections. Execute opens and closes a connection around each non-query, so the
 * connections stay closed between steps.
 */
namespace BullionCoinCounter
{
    using System;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;

    /// <summary>
    /// Does the host's part for Sql: makes each missing database file from its schema through Sql's
    /// own connection, so that the file carries its password, records each ID=Amount and
    /// Metal=Price argument, lists the coins held, and prints for each metal the ounces held, the
    /// newest price and their value.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            foreach (SQLiteConnection connection in new[] { Sql.sqlSystem, Sql.sqlUser })
            {
                // The path comes from Sql's own connection string, so the check and the schema use
                // the same file. For Data/User.db the schema read is Data/User.sql.
                string strFile = new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
                if (!File.Exists(strFile))
                {
                    // Opening the connection creates the empty file, and the whole schema text
                    // then runs as a single command.
                    Execute(new SQLiteCommand(File.ReadAllText(Path.ChangeExtension(strFile, "sql")), connection));
                }
            }

            foreach (string strArg in args)
            {
                // Each argument splits on '='. In "1=3" the left side parses as coin ID 1 and that
                // coin's amount is set to 3. In "Gold=2600" the left side is taken as a MetalPrice
                // column name. If an argument has no '=' or its right side is not a number, the
                // code throws.
                string[] strPair = strArg.Split('=');
                int nId;
                if (int.TryParse(strPair[0], out nId))
                {
                    Sql.UpdateAmount(nId, Convert.ToInt32(strPair[1]));
                }
                else
                {
                    // A column name cannot be a parameter, so the metal goes into the SQL text and
                    // only the date and price are bound. The row gets today's date in
                    // year-month-day form.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("INSERT INTO MetalPrice (Date, {0}) VALUES (@date, @price)", strPair[0]), Sql.GetConnection());
                    cmd.Parameters.AddWithValue("@date", DateTime.Today.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@price", Convert.ToDouble(strPair[1]));
                    Execute(cmd);
                }
            }

            // The join reaches the holdings through the USERDB name, and the inner join leaves out
            // catalogue coins that have no holdings row.
            DataSet dataset = Sql.GetDataSet("SELECT b.Amount, a.Name, a.Metal, a.Content FROM BullionCoins a INNER JOIN USERDB.BullionCounter b ON a.ID = b.CoinID");
            foreach (DataTable table in dataset.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine("{0} x {1} ({2}, {3} oz)", row["Amount"], row["Name"], row["Metal"], row["Content"]);
                }
            }

            // Each distinct metal is priced at its newest stored price. For example, 4 oz at 2600
            // prints a value of 10400.
            foreach (string strMetal in Sql.GetSimpleRecords("Metal"))
            {
                double dTotal = Sql.GetTotalAmount(strMetal);
                double dPrice = Sql.GetMetalPrice(strMetal);
                Console.WriteLine("{0}: {1} oz at {2} = {3}", strMetal, dTotal, dPrice, dTotal * dPrice);
            }
        }

        /// <summary>
        /// Opens the command's connection only for this call and closes it even when the statement
        /// throws, leaving Sql's shared connections closed. The command is disposed but the
        /// connection is not, since Main keeps using it.
        /// </summary>
        static void Execute(SQLiteCommand cmd)
        {
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Connection.Close();
                cmd.Dispose();
            }
        }
    }
}
