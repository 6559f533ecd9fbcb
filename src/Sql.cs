/*
 * Reads and writes two password-protected SQLite files through static methods: a system file
 * holding the coin catalogue and metal prices, and a user file holding how many of each coin are
 * owned. Every method opens one of two shared connections, runs its statements and closes the
 * connection in a finally block, so calls on the same connection must not nest or overlap, since
 * opening an already open connection throws. Queries that need both files attach the user file to
 * the system connection under an alias first and keep that connection open until the query ends.
 * Failures inside the try blocks are shown in a message box, and the method returns its default
 * result: an empty or partly filled DataSet, 0, 0.0 or a partly filled array.
 */
namespace BullionCoinCounter
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using System.Data.SQLite;

    static class Sql
    {
        /// <summary>
        /// Relative paths, so both files are found relative to the process's current directory.
        /// </summary>
        private const string dbSystem = "Data/System.db";
        private const string dbUser = "Data/User.db";
        /// <summary>
        /// Schema prefix for user tables once the user file is attached to the system connection.
        /// </summary>
        private const string dbUserAlias = "USERDB";
        private const string dbSystem_Password = "<db-password>";
        private const string dbUser_Password = "<db-password>";
        private const string bullionCounter = "BullionCounter";
        private const string bullionCoins = "BullionCoins";
        private const string metalPrice = "MetalPrice";

        /// <summary>
        /// Built once and shared by every method, which is why each method opens and closes the
        /// connection itself.
        /// </summary>
        public static SQLiteConnection sqlSystem = new SQLiteConnection(string.Format("Data Source={0};Password={1}", dbSystem, dbSystem_Password));
        public static SQLiteConnection sqlUser = new SQLiteConnection(string.Format("Data Source={0};Password={1}", dbUser, dbUser_Password));

        /// <summary>
        /// Runs any command against the user file alone; each result set becomes one table in the
        /// returned DataSet.
        /// </summary>
        public static DataSet GetDataSetCoins(string strCommand)
        {
            // Open sits outside the try, so a failure to open reaches the caller instead of the
            // message box.
            sqlUser.Open();
            DataSet dataset = new DataSet();
            try
            {
                SQLiteDataAdapter da = new SQLiteDataAdapter(strCommand, sqlUser);
                da.Fill(dataset);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("An error occurred, {0}.\n{1}", strCommand, e.Message));
            }
            finally
            {
                sqlUser.Close();
            }
            return dataset;
        }

        /// <summary>
        /// If CoinID is a primary or unique key, UpdateAmount(5, 3) replaces any existing row for
        /// coin 5 with (5, 3); otherwise it adds the row.
        /// </summary>
        public static void UpdateAmount(int nId, int nAmount)
        {
            sqlUser.Open();
            SQLiteCommand cmd = sqlUser.CreateCommand();
            try
            {
                SQLiteTransaction trans = sqlUser.BeginTransaction();
                cmd.CommandText = string.Format("INSERT OR REPLACE INTO {0} (CoinID, Amount) VALUES ({1}, {2})", bullionCounter, nId, nAmount);
                cmd.ExecuteNonQuery();
                // If the insert throws, Commit is skipped and the message box is shown before the
                // connection closes.
                trans.Commit();
            }
            catch (Exception e)
            {
                MessageBox.Show("Update amount failed.");
            }
            finally
            {
                cmd.Dispose();
                sqlUser.Close();
            }
        }

        /// <summary>
        /// Applies the same passwords the connection strings use, system file first; with no catch,
        /// an exception after the system step leaves the user file untouched.
        /// </summary>
        public static void AddPassword()
        {
            sqlSystem.Open();
            try
            {
                sqlSystem.ChangePassword(dbSystem_Password);
            }
            finally
            {
                sqlSystem.Close();
            }

            sqlUser.Open();
            try
            {
                sqlUser.ChangePassword(dbUser_Password);
            }
            finally
            {
                sqlUser.Close();
            }
        }

        /// <summary>
        /// Same order and error behaviour as AddPassword, for both files.
        /// </summary>
        public static void RemovePassword()
        {
            sqlSystem.Open();
            try
            {
                sqlSystem.ChangePassword("");
            }
            finally
            {
                sqlSystem.Close();
            }

            sqlUser.Open();
            try
            {
                sqlUser.ChangePassword("");
            }
            finally
            {
                sqlUser.Close();
            }
        }

        /// <summary>
        /// Hands out the shared system connection itself, normally closed since every other method
        /// closes it on exit.
        /// </summary>
        public static SQLiteConnection GetConnection()
        {
            return sqlSystem;
        }

        /// <summary>
        /// Counts distinct non-NULL values of the given column in the coin table; Gold, Gold,
        /// Silver and NULL give 2.
        /// </summary>
        public static int GetRecordCount(string strVariable)
        {
            sqlSystem.Open();
            SQLiteCommand cmd = sqlSystem.CreateCommand();
            cmd.CommandText = string.Format("SELECT COUNT(distinct {0}) FROM {1}", strVariable, bullionCoins);
            int nCount = 0;
            try
            {
                nCount = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                MessageBox.Show("An error occurred, getting record count.");        
            }
            finally
            {
                cmd.Dispose();
                sqlSystem.Close();
            }
            return nCount;
        }

        public static double GetMetalPrice(string strMetal)
        {
            sqlSystem.Open();
            SQLiteCommand cmd = sqlSystem.CreateCommand();
            cmd.CommandText = string.Format("SELECT {0} FROM {1} WHERE {0}>0 ORDER BY Date DESC LIMIT 1", strMetal, metalPrice);
            double dPrice = 0.0;
            try
            {
                dPrice = Convert.ToDouble(cmd.ExecuteScalar());
            }
            catch(Exception e)
            {
                MessageBox.Show(string.Format("An error occurred, {0}.", cmd.CommandText));        
            }
            finally
            {
                cmd.Dispose();
                sqlSystem.Close();
            }
            return dPrice;
        }

        /// <summary>
        /// Sums owned amount times content for one metal, such as 3 coins of content 1.0 plus 2 of
        /// content 0.5 giving 4.0.
        /// </summary>
        public static double GetTotalAmount(string strMetal)
        {
            string strAttach = string.Format("ATTACH '{0}' AS {1} KEY @password", dbUser, dbUserAlias);
            using (SQLiteCommand cmd = new SQLiteCommand(strAttach))
            {
                cmd.Connection = sqlSystem;
                cmd.Parameters.AddWithValue("@password", dbUser_Password);
                // The connection stays open from the attach through the query, because the
                // attachment belongs to the open connection.
                sqlSystem.Open();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // The method still runs the query after a failed attach, which then fails on
                    // the alias and shows its own message.
                    MessageBox.Show("Open user database failed.");
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            // Runs on the same open connection so the join can reach the attached user table
            // through its alias.
            SQLiteCommand cmd1 = sqlSystem.CreateCommand();
            cmd1.CommandText = string.Format("SELECT sum(b.amount*a.Content) FROM {0} a INNER JOIN {1}.{2} b on a.ID = b.CoinID WHERE a.Metal = @metal"
                                ,bullionCoins, dbUserAlias, bullionCounter);
            cmd1.Parameters.AddWithValue("@metal", strMetal);
            double dTotal = 0.0;
            try
            {
                // With no matching rows, SUM yields NULL, and the method returns 0.0.
                object oTotal = cmd1.ExecuteScalar();
                dTotal = oTotal == DBNull.Value ? 0.0 : Convert.ToDouble(oTotal);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("An error occurred, {0}.", cmd1.CommandText));
            }
            finally
            {
                cmd1.Dispose();
                // Closing here also ends the attachment, letting the next call attach under the
                // same alias again.
                sqlSystem.Close();
            }
            return dTotal;
        }

        /// <summary>
        /// Returns distinct non-NULL values of one catalogue column, sized by GetRecordCount.
        /// </summary>
        public static string[] GetSimpleRecords(string strVariable)
        {
            // Must run before this method opens sqlSystem, since GetRecordCount opens and closes
            // the same connection.
            int nCount = GetRecordCount(strVariable);
            string[] strValue = new string[nCount];

            sqlSystem.Open();
            SQLiteCommand cmd = sqlSystem.CreateCommand();
            cmd.CommandText = string.Format("SELECT distinct {0} as value FROM {1}", strVariable, bullionCoins);
            try
            {
                SQLiteDataReader reader = cmd.ExecuteReader();
                int nIndex = 0;
                while (reader.Read())
                {
                    // COUNT(distinct) skips NULL, so a NULL value takes no place in the array.
                    if (reader["value"] == DBNull.Value)
                    {
                        continue;
                    }
                    strValue[nIndex] = Convert.ToString(reader["value"]);
                    nIndex++;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("An error occurred, {0}.", cmd.CommandText));   
            }
            finally
            {
                cmd.Dispose();
                sqlSystem.Close();
            }
            // Slots the reader never filled stay null.
            return strValue;
        }

        /// <summary>
        /// Runs any command on the system connection with the user file attached, so the command
        /// can read both the catalogue and the user tables.
        /// </summary>
        public static DataSet GetDataSet(string strCommand)
        {
            string strAttach = string.Format("ATTACH '{0}' AS {1} KEY @password", dbUser, dbUserAlias);
            using (SQLiteCommand cmdattach = new SQLiteCommand(strAttach))
            {
                cmdattach.Connection = sqlSystem;
                cmdattach.Parameters.AddWithValue("@password", dbUser_Password);
                sqlSystem.Open();
                try
                {
                    cmdattach.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Open user database failed.");
                }
                finally
                {
                    cmdattach.Dispose();
                }
            }

            DataSet dataset = new DataSet();
            try{
                // Fill leaves an already open connection open, so the attachment is still present
                // when the command runs.
                SQLiteDataAdapter da = new SQLiteDataAdapter(strCommand, sqlSystem);
                da.Fill(dataset);
            }
            catch(Exception e){
                MessageBox.Show(string.Format("An error occurred, {0}.\n{1}", strCommand, e.Message));
            }
            finally
            {
                sqlSystem.Close();
            }
            return dataset;
        }
    }
}
