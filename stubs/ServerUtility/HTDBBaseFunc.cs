// Stand-in for the maker's library: the database helper, here on MySqlConnector.
// One instance holds one open connection; its callers serialise their calls (a lock, or one worker thread).
// Errors never escape: they are returned (-9999 / false / null) and kept for GetLastError().
//
// Procedure calls follow the project's return-code convention:
//   SET @ret = 0[, @out_i = <initial value>]; CALL proc(<params in list order>); SELECT @ret[, @out_i ...];
// Every result set of the procedure is read in order; @ret is the return code (0 = success, or the code
// the procedure set), and each output parameter's Value is replaced by its session variable afterwards.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using MySqlConnector;

namespace ServerUtility
{
    public class HTDBBaseFunc
    {
        public class StoredProcedureParam
        {
            internal StoredProcedureParam(string name, object value, bool isOutput)
            {
                Name = name;
                Value = value;
                IsOutput = isOutput;
            }

            internal string Name { get; private set; }

            internal bool IsOutput { get; private set; }

            public object Value { get; set; }
        }

        public enum ProcessErrorModeEnum
        {
            None
        }

        public enum ConnectionTypeEnum
        {
            MySql = 0,
            MySQL = MySql,
            SqlServer = 1,
            SQLServer = SqlServer
        }

        private const int HelperErrorCode = -9999;
        // A connection unused for this long is pinged before the next command, so one the server has
        // closed meanwhile is opened again instead of failing the call.
        private static readonly TimeSpan IdleCheckTime = TimeSpan.FromSeconds(60);

        private MySqlConnection _connection = null;
        private MySqlTransaction _transaction = null;
        private DateTime _lastUsed = DateTime.MinValue;
        private string _lastError = "";

        public ProcessErrorModeEnum ProcessErrorMode { get; set; }

        public ConnectionTypeEnum ConnectionType { get; private set; }

        /// <summary>
        /// Set to true before a call: that call and all that follow run in one transaction, which stays open
        /// until CommitTransaction or RollbackTransaction.
        /// </summary>
        public bool HoldDbTransNoCommit { get; set; }

        public bool DataBaseConnected
        {
            get { return _connection != null && _connection.State == ConnectionState.Open; }
        }

        #region Connection
        public bool ConnectDatabase(ConnectionTypeEnum connectionType, string server, string port, string database, string user, string password)
        {
            DisConnectDatabase();
            ConnectionType = connectionType;
            if (connectionType != ConnectionTypeEnum.MySql)
            {
                _lastError = "Only MySql connections are supported, not " + connectionType + ".";
                return false;
            }
            try
            {
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
                builder.Server = server;
                if (!string.IsNullOrEmpty(port))
                    builder.Port = uint.Parse(port, CultureInfo.InvariantCulture);
                builder.Database = database;
                builder.UserID = user;
                builder.Password = password;
                builder.AllowUserVariables = true;
                builder.TreatTinyAsBoolean = false;
                builder.ConvertZeroDateTime = true;
                builder.AllowZeroDateTime = false;
                builder.CharacterSet = "utf8mb4";
                builder.Pooling = false;
                _connection = new MySqlConnection(builder.ConnectionString);
                _connection.Open();
                _lastUsed = DateTime.Now;
                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                DisConnectDatabase();
                return false;
            }
        }

        public void DisConnectDatabase()
        {
            HoldDbTransNoCommit = false;
            _transaction = null;
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public string GetLastError()
        {
            return _lastError;
        }

        /// <summary>
        /// Opens the connection again when it has dropped. A transaction that was open on the dropped
        /// connection is gone (the server rolled it back), which fails this call.
        /// </summary>
        private void EnsureConnected()
        {
            if (_connection == null)
                throw new InvalidOperationException("Not connected to a database.");
            bool alive = _connection.State == ConnectionState.Open;
            if (alive && DateTime.Now - _lastUsed > IdleCheckTime)
                alive = _connection.Ping();
            if (!alive)
            {
                bool lostTransaction = _transaction != null;
                _transaction = null;
                _connection.Close();
                _connection.Open();
                if (lostTransaction)
                    throw new InvalidOperationException("The connection dropped inside a transaction; the transaction was rolled back.");
            }
            _lastUsed = DateTime.Now;
            if (HoldDbTransNoCommit && _transaction == null)
                _transaction = _connection.BeginTransaction();
        }

        private void SetError(string errMsg, Exception e)
        {
            _lastError = string.IsNullOrEmpty(errMsg) ? e.Message : errMsg + ": " + e.Message;
        }
        #endregion

        #region Transactions
        public void CommitTransaction()
        {
            CommitTransaction("");
        }

        public bool CommitTransaction(string errMsg)
        {
            HoldDbTransNoCommit = false;
            if (_transaction == null)
                return true;
            MySqlTransaction transaction = _transaction;
            _transaction = null;
            try
            {
                transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                SetError(errMsg, e);
                // Closing drops what is left of the transaction; the next call opens the connection again.
                _connection.Close();
                return false;
            }
        }

        public void RollbackTransaction()
        {
            HoldDbTransNoCommit = false;
            if (_transaction == null)
                return;
            MySqlTransaction transaction = _transaction;
            _transaction = null;
            try
            {
                transaction.Rollback();
            }
            catch (Exception e)
            {
                SetError("", e);
                _connection.Close();
            }
        }
        #endregion

        #region Stored procedures
        public StoredProcedureParam GenStoredProcedureParam(string name, string typeName, object value)
        {
            return GenStoredProcedureParam(name, typeName, value, false);
        }

        public StoredProcedureParam GenStoredProcedureParam(string name, string typeName, object value, bool isOutput)
        {
            return new StoredProcedureParam(name, value, isOutput);
        }

        /// <summary>
        /// The parameter called <paramref name="name"/> (compared without case), or null.
        /// </summary>
        public static StoredProcedureParam GetStoredProcedureParam(ArrayList parameters, string name)
        {
            foreach (object item in parameters)
            {
                StoredProcedureParam param = item as StoredProcedureParam;
                if (param != null && string.Equals(param.Name, name, StringComparison.OrdinalIgnoreCase))
                    return param;
            }
            return null;
        }

        public int ExecStoredProcedure(string procName, ref ArrayList parameters)
        {
            return ExecStoredProcedure(procName, ref parameters, "");
        }

        public int ExecStoredProcedure(string procName, ref ArrayList parameters, string errMsg)
        {
            List<DataTable> tables;
            return CallProcedure(procName, parameters, errMsg, out tables);
        }

        public int ExecStoredProcedure(string procName, ref ArrayList parameters, ref DataTable dataTable)
        {
            return ExecStoredProcedure(procName, ref parameters, ref dataTable, "");
        }

        /// <summary>
        /// <paramref name="dataTable"/> receives the first result set (an empty table when there is none); it is
        /// left as it was when the call fails with -9999.
        /// </summary>
        public int ExecStoredProcedure(string procName, ref ArrayList parameters, ref DataTable dataTable, string errMsg)
        {
            List<DataTable> tables;
            int ret = CallProcedure(procName, parameters, errMsg, out tables);
            if (tables != null)
                dataTable = tables.Count > 0 ? tables[0] : new DataTable();
            return ret;
        }

        /// <summary>
        /// <paramref name="dataSet"/> receives every result set in order; it is left as it was when the call
        /// fails with -9999.
        /// </summary>
        public int ExecStoredProcedure(string procName, ref ArrayList parameters, ref DataSet dataSet, string errMsg)
        {
            List<DataTable> tables;
            int ret = CallProcedure(procName, parameters, errMsg, out tables);
            if (tables != null)
                dataSet = ToDataSet(tables);
            return ret;
        }

        /// <summary>
        /// Runs the procedure by the return-code convention. <paramref name="tables"/> is null when the helper
        /// failed (-9999).
        /// </summary>
        private int CallProcedure(string procName, ArrayList parameters, string errMsg, out List<DataTable> tables)
        {
            tables = null;
            try
            {
                List<StoredProcedureParam> outputs = new List<StoredProcedureParam>();
                List<MySqlParameter> values = new List<MySqlParameter>();
                StringBuilder setPart = new StringBuilder("SET @ret = 0");
                StringBuilder callPart = new StringBuilder();
                StringBuilder selectPart = new StringBuilder("SELECT @ret");
                for (int i = 0; i < parameters.Count; i++)
                {
                    StoredProcedureParam param = (StoredProcedureParam)parameters[i];
                    string valueName = "@p" + i.ToString(CultureInfo.InvariantCulture);
                    values.Add(new MySqlParameter(valueName, param.Value ?? DBNull.Value));
                    if (i > 0)
                        callPart.Append(", ");
                    if (param.IsOutput)
                    {
                        string variable = "@sp_out" + i.ToString(CultureInfo.InvariantCulture);
                        setPart.Append(", ").Append(variable).Append(" = ").Append(valueName);
                        selectPart.Append(", ").Append(variable);
                        callPart.Append(variable);
                        outputs.Add(param);
                    }
                    else
                        callPart.Append(valueName);
                }
                string sql = setPart + "; CALL " + procName + "(" + callPart + "); " + selectPart + ";";

                List<DataTable> results = Query(sql, values);
                DataTable status = results[results.Count - 1];
                results.RemoveAt(results.Count - 1);
                for (int i = 0; i < outputs.Count; i++)
                    outputs[i].Value = ToOutputValue(status.Rows[0][i + 1], outputs[i].Value);
                tables = results;
                object code = status.Rows[0][0];
                return code is DBNull ? 0 : Convert.ToInt32(code, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                SetError(errMsg, e);
                return HelperErrorCode;
            }
        }

        /// <summary>
        /// A session variable's value converted to the type of the parameter's initial value (an int stays an
        /// int, a string a string); NULL becomes DBNull.
        /// </summary>
        private static object ToOutputValue(object value, object initialValue)
        {
            if (value is DBNull || initialValue == null || initialValue is DBNull)
                return value;
            Type target = initialValue.GetType();
            if (target == typeof(string))
            {
                byte[] bytes = value as byte[];
                return bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is IConvertible && initialValue is IConvertible && !target.IsEnum)
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            return value;
        }
        #endregion

        #region Plain SQL
        public int ExecuteNoQuery(string sql)
        {
            return ExecuteNoQuery(sql, "");
        }

        /// <summary>
        /// Runs one or more statements: 0 on success, -9999 on failure.
        /// </summary>
        public int ExecuteNoQuery(string sql, string errMsg)
        {
            try
            {
                Query(sql, null);
                return 0;
            }
            catch (Exception e)
            {
                SetError(errMsg, e);
                return HelperErrorCode;
            }
        }

        /// <summary>
        /// The first column of the first row (DBNull for a NULL cell); null when there is no row or on failure.
        /// </summary>
        public object ExecuteScalar(string sql, string errMsg)
        {
            try
            {
                List<DataTable> results = Query(sql, null);
                if (results.Count == 0 || results[0].Rows.Count == 0 || results[0].Columns.Count == 0)
                    return null;
                return results[0].Rows[0][0];
            }
            catch (Exception e)
            {
                SetError(errMsg, e);
                return null;
            }
        }

        public bool OpenDataTable(ref DataTable dataTable, string sql)
        {
            return OpenDataTable(ref dataTable, sql, "");
        }

        /// <summary>
        /// <paramref name="dataTable"/> receives the first result set; it is left as it was on failure.
        /// </summary>
        public bool OpenDataTable(ref DataTable dataTable, string sql, string errMsg)
        {
            try
            {
                List<DataTable> results = Query(sql, null);
                dataTable = results.Count > 0 ? results[0] : new DataTable();
                return true;
            }
            catch (Exception e)
            {
                SetError(errMsg, e);
                return false;
            }
        }

        /// <summary>
        /// <paramref name="dataSet"/> receives one table per statement that returns rows, in order; it is left
        /// as it was on failure.
        /// </summary>
        public bool OpenDataSet(ref DataSet dataSet, string sql, string errMsg)
        {
            try
            {
                dataSet = ToDataSet(Query(sql, null));
                return true;
            }
            catch (Exception e)
            {
                SetError(errMsg, e);
                return false;
            }
        }
        #endregion

        #region Reading
        /// <summary>
        /// Runs the SQL text (any number of statements) and returns every result set in order.
        /// </summary>
        private List<DataTable> Query(string sql, List<MySqlParameter> values)
        {
            EnsureConnected();
            List<DataTable> results = new List<DataTable>();
            using (MySqlCommand command = new MySqlCommand(sql, _connection, _transaction))
            {
                if (values != null)
                {
                    foreach (MySqlParameter value in values)
                        command.Parameters.Add(value);
                }
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                            results.Add(ReadTable(reader));
                    }
                    while (reader.NextResult());
                }
            }
            return results;
        }

        /// <summary>
        /// The current result set as a table whose columns keep the driver's types. A repeated column name
        /// gets a number appended (UserID, UserID1 ...).
        /// </summary>
        private static DataTable ReadTable(MySqlDataReader reader)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                string columnName = name;
                for (int n = 1; name != "" && table.Columns.Contains(columnName); n++)
                    columnName = name + n.ToString(CultureInfo.InvariantCulture);
                table.Columns.Add(columnName, reader.GetFieldType(i));
            }
            object[] row = new object[reader.FieldCount];
            table.BeginLoadData();
            while (reader.Read())
            {
                reader.GetValues(row);
                table.LoadDataRow(row, true);
            }
            table.EndLoadData();
            return table;
        }

        private static DataSet ToDataSet(List<DataTable> tables)
        {
            DataSet dataSet = new DataSet();
            for (int i = 0; i < tables.Count; i++)
            {
                tables[i].TableName = i == 0 ? "Table" : "Table" + i.ToString(CultureInfo.InvariantCulture);
                dataSet.Tables.Add(tables[i]);
            }
            return dataSet;
        }
        #endregion
    }
}
