using System;
using Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
	/// <summary>
	/// The test database that .ci/run starts; its connection string is in APP_DB.
	/// </summary>
	internal static class Database
	{
		public static MyConnect Connect()
		{
			string connectionString = Environment.GetEnvironmentVariable("APP_DB");
			Assert.False(string.IsNullOrEmpty(connectionString), "APP_DB is not set: run the tests through .ci/run");
			return new MyConnect(connectionString);
		}

		/// <summary>
		/// Hands in a connection and a language as the host program does.
		/// </summary>
		public static MyConnect HandIn(string language)
		{
			MyConnect connection = Connect();
			AppDomain.CurrentDomain.SetData(StringTable.GetString(-490489048), connection);
			AppDomain.CurrentDomain.SetData(StringTable.GetString(-490489032), language);
			return connection;
		}

		public static void Run(MyConnect connection, string sql)
		{
			Assert.True(connection.Execute(sql, null, null) >= 0, sql);
		}
	}
}
