using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace BaseClass.Data
{
    /// <summary>
    /// Runs SQL through ODBC, binding the ? marks to the parameters in list order. No query throws:
    /// a failed one returns false or the default and leaves its error in Exception.
    /// </summary>
    public class DB
    {
        private readonly string _connStr;

        /// <summary>
        /// The last call's error; null when it succeeded or only found nothing.
        /// </summary>
        public Exception Exception { get; private set; }

        private DB(string connStr)
        {
            _connStr = connStr;
        }

        /// <summary>
        /// Throws when the database cannot be reached.
        /// </summary>
        /// <param name="connStr">an ODBC connection string, as ProjSettings.GetOdbcConnSettings gives it</param>
        public static DB CreateDB(string connStr)
        {
            using (OdbcConnection conn = new OdbcConnection(connStr))
            {
                conn.Open();
            }
            return new DB(connStr);
        }

        /// <summary>
        /// Fills dt with the rows; true on success, even with no rows.
        /// </summary>
        public bool Query(ref DataTable dt, string sql, DBParam[] @params)
        {
            Exception = null;
            try
            {
                using (OdbcConnection conn = new OdbcConnection(_connStr))
                using (OdbcDataAdapter da = new OdbcDataAdapter(CreateCommand(conn, sql, @params)))
                {
                    dt = new DataTable();
                    da.Fill(dt);
                }
                return true;
            }
            catch (Exception ex)
            {
                Exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Gives the first row; false when the query failed or found no row.
        /// </summary>
        public bool Query(ref DataRow dr, string sql, DBParam[] @params)
        {
            DataTable dt = null;
            if (!Query(ref dt, sql, @params) || dt.Rows.Count == 0)
            {
                return false;
            }
            dr = dt.Rows[0];
            return true;
        }

        /// <summary>
        /// True when the query finds a row.
        /// </summary>
        public bool Query(string sql, DBParam[] @params)
        {
            DataRow dr = null;
            return Query(ref dr, sql, @params);
        }

        /// <summary>
        /// The first field of the first row as T; tDefault when there is no row or it is NULL.
        /// </summary>
        public T QueryFld<T>(string sql, DBParam[] @params, T tDefault)
        {
            DataRow dr = null;
            if (!Query(ref dr, sql, @params) || dr.IsNull(0))
            {
                return tDefault;
            }
            return Convert.ChangeType<T>(dr[0], tDefault);
        }

        /// <summary>
        /// Runs a statement that returns no rows, inside a transaction when bTransaction is true.
        /// </summary>
        public bool ExecuteSQL(string sql, DBParam[] @params, bool bTransaction)
        {
            Exception = null;
            try
            {
                using (OdbcConnection conn = new OdbcConnection(_connStr))
                {
                    OdbcCommand cmd = CreateCommand(conn, sql, @params);
                    conn.Open();
                    cmd.Transaction = bTransaction ? conn.BeginTransaction() : null;
                    cmd.ExecuteNonQuery();
                    if (bTransaction)
                    {
                        cmd.Transaction.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Exception = ex;
                return false;
            }
        }

        private static OdbcCommand CreateCommand(OdbcConnection conn, string sql, DBParam[] @params)
        {
            OdbcCommand cmd = new OdbcCommand(sql, conn);
            foreach (DBParam param in @params ?? new DBParam[0])
            {
                cmd.Parameters.AddWithValue(param.Name, param.Value ?? DBNull.Value);
            }
            return cmd;
        }
    }

    /// <summary>
    /// The parameters of one statement, in the order of its ? marks.
    /// </summary>
    public class DBParams : List<DBParam>
    {
    }

    public class DBParam
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public DBParam(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
