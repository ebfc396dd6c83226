/*
 * Passes the first command-line argument to PritaTor as a config file path and prints the returned
 * string.
 */
using System;

namespace PritaTor.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string strClearedTransactionRcds = new PritaTor().ProduceClearedTransactionRcds(args[0]);

            Console.WriteLine(strClearedTransactionRcds);
        }
    }
}
