/*
 * Fetches store records by running the stored procedure usp_GetStore with no parameters through
 * ExecuteProcedure, which maps each row onto EnterpriseModel by matching column names to property
 * names.
 */
using ModelLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SupportToolDataAccessLayer
{
    public class EnterpriseDataRepository : AdoRepository<EnterpriseModel>
    {
        public List<EnterpriseModel> GetStoreDetails()
        {
            try
            {
                Hashtable parms = new Hashtable();
                using (SqlCommand command = new SqlCommand("usp_GetStore"))
                {
                    return ExecuteProcedure(command, parms);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
