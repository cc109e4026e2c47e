// Stand-in for the Data Access Application Block's SqlHelper (served by no registry): only the
// overloads the mappers call. Each opens the connection when it is closed, runs the command and
// closes again what it opened. Parameters are passed as SqlParameter objects.
using System;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
	public sealed class SqlHelper
	{
		private SqlHelper() { }

		public static void FillDataset(SqlConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, params SqlParameter[] commandParameters)
		{
			Run(connection, commandType, commandText, commandParameters, cmd =>
			{
				using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
				{
					// The result sets fill the named tables in order: Table, Table1, ...
					for (int i = 0; tableNames != null && i < tableNames.Length; i++)
						adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
					adapter.Fill(dataSet);
				}
				return null;
			});
		}

		public static void FillDataset(SqlConnection connection, string spName, DataSet dataSet, string[] tableNames, params object[] parameterValues)
		{
			FillDataset(connection, CommandType.StoredProcedure, spName, dataSet, tableNames, AsParameters(parameterValues));
		}

		public static int ExecuteNonQuery(SqlConnection connection, string spName, params object[] parameterValues)
		{
			return (int)Run(connection, CommandType.StoredProcedure, spName, AsParameters(parameterValues), cmd => cmd.ExecuteNonQuery());
		}

		public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			return Run(connection, commandType, commandText, commandParameters, cmd => cmd.ExecuteScalar());
		}

		private static SqlParameter[] AsParameters(object[] values)
		{
			if (values == null)
				return new SqlParameter[0];
			return Array.ConvertAll(values, v => v as SqlParameter ?? throw new ArgumentException("parameters are passed as SqlParameter"));
		}

		private static object Run(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters, Func<SqlCommand, object> action)
		{
			bool opened = false;
			if (connection.State != ConnectionState.Open)
			{
				connection.Open();
				opened = true;
			}
			try
			{
				using (SqlCommand cmd = new SqlCommand(commandText, connection))
				{
					cmd.CommandType = commandType;
					if (parameters != null)
						foreach (SqlParameter p in parameters)
							cmd.Parameters.Add(p);
					object result = action(cmd);
					cmd.Parameters.Clear();
					return result;
				}
			}
			finally
			{
				if (opened)
					connection.Close();
			}
		}
	}
}
