/*
 * Gives typed repositories a shared way to run SQL Server commands and turn the results into
 * objects of type T. Every instance holds one connection. Each method attaches the given command
 * to that connection, opens it, runs the command and closes it in a finally block. Rows reach T in
 * one of two ways: through the PopulateRecord override (GetRecords, GetRecord), or through
 * reflection that matches column names to property names (CreateList for readers, ConvertDataTable
 * and GetItem for filled DataTables). ToDataTable does the reverse and turns a list of objects
 * into a table.
 */
using ModelLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace SupportToolDataAccessLayer
{
    public abstract class AdoRepository<T> where T : class
    {
        /// <summary>
        /// Built when the instance is constructed, from the connection string named "connection" in
        /// the application config. All methods below reuse this one object. GetRecords and
        /// GetRecord open it without checking its state, so it must be closed when they are called.
        /// </summary>
        private SqlConnection _connection = new SqlConnection(ConfigurationManager.ConnectionStrings["connection"].ToString());

        /// <summary>
        /// Per-row hook for GetRecords and GetRecord, which call it with the reader on the current
        /// row. The base version returns null, so those methods give null entries unless a subclass
        /// overrides it.
        /// </summary>
        public virtual T PopulateRecord(SqlDataReader reader)
        {
            return null;
        }

        /// <summary>
        /// Every public property of T needs a column of the same name, because GetOrdinal throws
        /// when the column is missing. DBNull columns leave the property at its default. Example:
        /// an int column holding 5 mapped to an int? property converts to the underlying int and
        /// stores 5.
        /// </summary>
        public virtual List<T> CreateList(SqlDataReader reader)
        {
            var list = new List<T>();
            while (reader.Read())
            {
                // Activator.CreateInstance<T> requires T to have a public parameterless
                // constructor.
                var item = Activator.CreateInstance<T>();
                foreach (var info in typeof(T).GetProperties())
                {
                    if (!reader.IsDBNull(reader.GetOrdinal(info.Name)))
                    {
                        Type t = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
                        info.SetValue(item, Convert.ChangeType(reader[info.Name], t), null);
                    }
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Produces one entry per row. An empty result gives an empty list, not null.
        /// </summary>
        protected IEnumerable<T> GetRecords(SqlCommand command)
        {
            var list = new List<T>();
            command.Connection = _connection;
            _connection.Open();

            try
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(PopulateRecord(reader));
                    }
                }
            }
            finally
            {
                _connection.Close();
            }

            return list;
        }

        /// <summary>
        /// Returns the first row only. If there are no rows it returns default(T), which is null
        /// for the class constraint.
        /// </summary>
        protected T GetRecord(SqlCommand command)
        {
            T model = default(T);
            command.Connection = _connection;
            _connection.Open();

            try
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        model = PopulateRecord(reader);

                        // Stops after the first row; any further rows are never read.
                        break;
                    }
                }
            }
            finally
            {
                _connection.Close();
            }

            return model;
        }

        /// <summary>
        /// Forces the command to run as a stored procedure and opens the connection only when it is
        /// closed. Rows are mapped by CreateList, so the result set must have a column for each
        /// property of T.
        /// </summary>
        protected List<T> ExecuteStoredProc(SqlCommand command)
        {
            List<T> result = new List<T>();

            if (_connection != null && _connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
            command.Connection = _connection;
            command.CommandType = CommandType.StoredProcedure;

            try
            {
                using (var reader = command.ExecuteReader())
                {
                    result = CreateList(reader);
                }
            }
            finally
            {
                _connection.Close();
            }

            return result;
        }

        /// <summary>
        /// Each Hashtable entry becomes a parameter named by its key. parms must not be null
        /// because Count is read; an empty table adds no parameters. Rows are mapped by
        /// ConvertDataTable, which skips properties that have no matching column.
        /// </summary>
        protected List<T> ExecuteProcedure(SqlCommand command, Hashtable parms)
        {
            List<T> ltData = new List<T>();
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter();
            if (_connection != null && _connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
            command.Connection = _connection;
            // A timeout of 0 makes the command wait without limit.
            command.CommandTimeout = 0;
            command.CommandType = CommandType.StoredProcedure;
            try
            {
                if (parms.Count > 0)
                {
                    foreach (DictionaryEntry entry in parms)
                    {
                        command.Parameters.AddWithValue(entry.Key.ToString(), entry.Value);
                    }
                }
                da.SelectCommand = command;
                // The connection is already open, so Fill leaves it open and the finally block
                // closes it.
                da.Fill(dt);

                // Convert Model
                ltData = ConvertDataTable<T>(dt);
            }
            catch (Exception ex)
            {
                _connection.Close();
                throw ex;
            }
            finally
            {
                _connection.Close();
            }
            return ltData;

        }

        /// <summary>
        /// Fills one DataTable per result set the procedure returns, with no mapping to T.
        /// </summary>
        protected DataSet ExecuteProcedureDataset(SqlCommand command, Hashtable parms)
        {
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter();
            if (_connection != null && _connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
            command.Connection = _connection;
            command.CommandType = CommandType.StoredProcedure;
            try
            {
                if (parms.Count > 0)
                {
                    foreach (DictionaryEntry entry in parms)
                    {
                        command.Parameters.AddWithValue(entry.Key.ToString(), entry.Value);
                    }
                }
                da.SelectCommand = command;
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                _connection.Close();
                throw ex;
            }
            finally
            {
                _connection.Close();
            }
            return ds;

        }

        /// <summary>
        /// Declares its own type parameter T, separate from the class's T, so it can be called for
        /// any type.
        /// </summary>
        public static List<T> ConvertDataTable<T>(DataTable dt)
        {
            List<T> data = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T item = GetItem<T>(row);
                data.Add(item);
            }
            return data;
        }

        /// <summary>
        /// For each column it scans all properties for an exact, case-sensitive name match. Columns
        /// with no matching property are ignored. A value whose string form is empty, such as
        /// DBNull or an empty string, stores null. Example: a column Qty holding 7 with an int? Qty
        /// property converts to int and stores 7.
        /// </summary>
        public static T GetItem<T>(DataRow dr)
        {
            T obj = Activator.CreateInstance<T>();

            foreach (DataColumn column in dr.Table.Columns)
            {
                foreach (PropertyInfo pro in typeof(T).GetProperties())
                {
                    if (pro.Name == column.ColumnName)
                    {
                        if (dr[column.ColumnName].ToString() != "")
                        {
                            pro.SetValue(obj, Convert.ChangeType(dr[column.ColumnName], Nullable.GetUnderlyingType(pro.PropertyType) ?? pro.PropertyType), null);
                        }
                        else
                        {
                            pro.SetValue(obj, null, null);
                        }
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Returns the filled table from inside the try block; the finally block still closes the
        /// connection afterwards.
        /// </summary>
        protected DataTable ExecuteProcudereDT(SqlCommand command, Hashtable parms)
        {
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter();
            if (_connection != null && _connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
            command.Connection = _connection;
            command.CommandType = CommandType.StoredProcedure;
            try
            {
                if (parms.Count > 0)
                {
                    foreach (DictionaryEntry entry in parms)
                    {
                        command.Parameters.AddWithValue(entry.Key.ToString(), entry.Value);
                    }
                }
                da.SelectCommand = command;
                da.Fill(dt);

                return dt;
            }
            catch (Exception)
            {
                _connection.Close();
                throw;
            }
            finally
            {
                _connection.Close();
            }


        }

        /// <summary>
        /// Builds one column per public instance property, named after it, and one row per item.
        /// Values are written in the same property order as the columns.
        /// </summary>
        public DataTable ToDataTable<T>(List<T> items)
        {
            DataTable dataTable = new DataTable(typeof(T).Name);

            //Get all the properties by using reflection   
            PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in Props)
            {
                //Setting column names as Property names  
                dataTable.Columns.Add(prop.Name);
            }
            foreach (T item in items)
            {
                var values = new object[Props.Length];
                for (int i = 0; i < Props.Length; i++)
                {
                    //inserting property values to datatable rows  
                    values[i] = Props[i].GetValue(item, null);
                }
                dataTable.Rows.Add(values);
            }
            return dataTable;
        }


    }
}
