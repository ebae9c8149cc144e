using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Shared
{
	/// <summary>
	/// The one database connection the host program hands in, opened on first use. SQL takes '?'
	/// placeholders, bound by position from the parameter list.
	/// </summary>
	public class MyConnect
	{
		private readonly MySqlConnection connection;
		private MySqlTransaction activeTransaction;

		public MyConnect(string connectionString)
		{
			connection = new MySqlConnection(connectionString);
		}

		/// <summary>
		/// The connection the host program handed in with AppDomain.SetData.
		/// </summary>
		internal static MyConnect HandedIn => (MyConnect)NumberFormatter.Resolve(StringTable.GetString(-490489048));

		/// <summary>
		/// Runs a query and reads all its rows, so several queries can stay open at once. A
		/// statement that fails gives a query whose Status is false.
		/// </summary>
		public MyQuery AddQuery(string sql, List<QueryParameter> parameters, bool buffered)
		{
			return AddQuery(sql, parameters, buffered, null);
		}

		public MyQuery AddQuery(string sql, List<QueryParameter> parameters, bool buffered, ConfigSection transaction)
		{
			MyQuery query = new MyQuery(this);
			try
			{
				using (MySqlCommand command = CreateCommand(sql, ValuesOf(parameters), transaction))
				using (MySqlDataReader reader = command.ExecuteReader())
				{
					query.Load(reader);
				}
			}
			catch (Exception ex) when (ex is MySqlException || ex is InvalidOperationException)
			{
				query.FreeQuery();
			}
			return query;
		}

		/// <summary>
		/// Runs a statement and returns the rows it affected, or -1 when it fails.
		/// </summary>
		public int Execute(string sql, List<QueryParameter> parameters, ConfigSection transaction)
		{
			return Execute(sql, ValuesOf(parameters), transaction);
		}

		internal int Execute(string sql, IEnumerable<object> values, ConfigSection transaction)
		{
			try
			{
				using (MySqlCommand command = CreateCommand(sql, values, transaction))
				{
					return command.ExecuteNonQuery();
				}
			}
			catch (Exception ex) when (ex is MySqlException || ex is InvalidOperationException)
			{
				return -1;
			}
		}

		public ConfigSection BeginTransaction()
		{
			activeTransaction = Open().BeginTransaction();
			return new ConfigSection(activeTransaction);
		}

		/// <summary>
		/// Returns true once the transaction is committed.
		/// </summary>
		public bool Commit(ConfigSection transaction)
		{
			try
			{
				transaction.Transaction.Commit();
				return true;
			}
			catch (Exception ex) when (ex is MySqlException || ex is InvalidOperationException)
			{
				return false;
			}
			finally
			{
				End(transaction);
			}
		}

		public void Rollback(ConfigSection transaction)
		{
			try
			{
				transaction.Transaction.Rollback();
			}
			catch (Exception ex) when (ex is MySqlException || ex is InvalidOperationException)
			{
			}
			finally
			{
				End(transaction);
			}
		}

		public void FreeQuery(MyQuery query)
		{
			query.FreeQuery();
		}

		private void End(ConfigSection transaction)
		{
			if (activeTransaction == transaction.Transaction)
			{
				activeTransaction = null;
			}
			transaction.Transaction.Dispose();
		}

		private MySqlConnection Open()
		{
			if (connection.State != ConnectionState.Open)
			{
				connection.Open();
			}
			return connection;
		}

		// A statement on this connection runs inside its open transaction, as it does on the
		// server, whether or not the caller passes the handle.
		private MySqlCommand CreateCommand(string sql, IEnumerable<object> values, ConfigSection transaction)
		{
			MySqlCommand command = new MySqlCommand(sql, Open(), transaction?.Transaction ?? activeTransaction);
			foreach (object value in values)
			{
				command.Parameters.Add(new MySqlParameter { Value = value ?? DBNull.Value });
			}
			return command;
		}

		private static IEnumerable<object> ValuesOf(List<QueryParameter> parameters)
		{
			return (parameters ?? new List<QueryParameter>()).Select(parameter => (object)parameter.Value);
		}
	}
}
