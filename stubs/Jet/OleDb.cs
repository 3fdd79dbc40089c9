// Stand-in for the Jet database engine behind System.Data.OleDb (OleDbConnection, OleDbCommand,
// OleDbDataReader, OleDbParameterCollection): Mono's OleDb does not run, so these types take the place
// of System.Data's in the assembly that compiles them and hand each call on to SQLite (Mono.Data.Sqlite).
// The connection string's Data Source file is the SQLite database; the Provider and logon keys are ignored.
using System;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal class OleDbConnection : IDisposable
	{
		internal SqliteConnection m_connection;

		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			m_connection = new SqliteConnection("Data Source=" + builder["Data Source"] + ";Version=3;FailIfMissing=True");
		}

		public void Open()
		{
			m_connection.Open();
		}

		public void Close()
		{
			m_connection.Close();
		}

		public void Dispose()
		{
			m_connection.Dispose();
		}
	}

	internal class OleDbParameterCollection
	{
		internal List<object> m_values = new List<object>();

		// OleDb binds parameters by position (the ? marks); the name is not used.
		public void AddWithValue(string parameterName, object value)
		{
			m_values.Add(value);
		}
	}

	internal class OleDbCommand
	{
		private OleDbParameterCollection m_parameters = new OleDbParameterCollection();

		public OleDbConnection Connection { get; set; }
		public string CommandText { get; set; }
		public OleDbParameterCollection Parameters
		{
			get { return m_parameters; }
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(CreateCommand().ExecuteReader());
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand command = CreateCommand())
			{
				return command.ExecuteNonQuery();
			}
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand command = CreateCommand())
			{
				return command.ExecuteScalar();
			}
		}

		private SqliteCommand CreateCommand()
		{
			SqliteCommand command = new SqliteCommand(CommandText, Connection.m_connection);
			foreach (object value in m_parameters.m_values)
			{
				SqliteParameter parameter = new SqliteParameter();
				parameter.Value = value;
				command.Parameters.Add(parameter);
			}
			return command;
		}
	}

	internal class OleDbDataReader : IDisposable
	{
		private SqliteDataReader m_reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			m_reader = reader;
		}

		public bool Read()
		{
			return m_reader.Read();
		}

		public string GetString(int ordinal)
		{
			return m_reader.GetString(ordinal);
		}

		public int GetInt32(int ordinal)
		{
			return m_reader.GetInt32(ordinal);
		}

		public bool GetBoolean(int ordinal)
		{
			return m_reader.GetBoolean(ordinal);
		}

		public void Dispose()
		{
			m_reader.Dispose();
		}
	}
}
