using System;
using SupportToolDataAccessLayer;

namespace StoreList
{
    public class Program
    {
        public static void Main()
        {
            foreach (var store in new Enterprise().GetStoreDetails())
            {
                Console.WriteLine(store.StoreId + " " + store.StoreName);
            }
        }
    }
}
