using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ModelLayer;

namespace SupportToolDataAccessLayer.Tests
{
    // A caller's repository, as a program built on AdoRepository would write it.
    public class StoreRepository : AdoRepository<EnterpriseModel>
    {
        public override EnterpriseModel PopulateRecord(SqlDataReader reader)
        {
            return new EnterpriseModel { StoreId = Convert.ToInt32(reader["StoreId"]), StoreName = (string)reader["StoreName"] };
        }

        public List<EnterpriseModel> Procedure(string name, Hashtable parms)
        {
            return ExecuteProcedure(new SqlCommand(name), parms);
        }

        public List<EnterpriseModel> StoredProc(string name)
        {
            return ExecuteStoredProc(new SqlCommand(name));
        }

        public DataSet Dataset(string name)
        {
            return ExecuteProcedureDataset(new SqlCommand(name), new Hashtable());
        }

        public DataTable Table(string name)
        {
            return ExecuteProcudereDT(new SqlCommand(name), new Hashtable());
        }

        public IEnumerable<EnterpriseModel> Records(string sql)
        {
            return GetRecords(new SqlCommand(sql));
        }

        public EnterpriseModel Record(string sql)
        {
            return GetRecord(new SqlCommand(sql));
        }
    }
}
