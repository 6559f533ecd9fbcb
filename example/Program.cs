namespace BullionCoinCounter
{
    using System;
    using System.Data;

    /// <summary>
    /// Does the host's part for Sql: records each ID=Amount argument, lists the coins held, and
    /// prints for each metal the ounces held, the newest price and their value.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            foreach (string strArg in args)
            {
                string[] strPair = strArg.Split('=');
                Sql.UpdateAmount(Convert.ToInt32(strPair[0]), Convert.ToInt32(strPair[1]));
            }

            DataSet dataset = Sql.GetDataSet("SELECT b.Amount, a.Name, a.Metal, a.Content FROM BullionCoins a INNER JOIN USERDB.BullionCounter b ON a.ID = b.CoinID");
            foreach (DataTable table in dataset.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine("{0} x {1} ({2}, {3} oz)", row["Amount"], row["Name"], row["Metal"], row["Content"]);
                }
            }

            foreach (string strMetal in Sql.GetSimpleRecords("Metal"))
            {
                double dTotal = Sql.GetTotalAmount(strMetal);
                double dPrice = Sql.GetMetalPrice(strMetal);
                Console.WriteLine("{0}: {1} oz at {2} = {3}", strMetal, dTotal, dPrice, dTotal * dPrice);
            }
        }
    }
}
