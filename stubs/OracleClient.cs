// Stand-in for System.Data.OracleClient, whose native client and server can't be had here: only the
// members the node calls, over SQLite through Mono.Data.Sqlite. A connection string keeps Oracle's form:
// Data Source names a folder of SQLite files, one a schema; <User ID>.db is the connection's own schema
// and each other .db file there is attached under its file name, so that SCHEMA.TABLE reads SCHEMA.db.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OracleClient
{
	public enum OracleType
	{
		Cursor,
		VarChar
	}

	public sealed class OracleException : Exception
	{
		internal OracleException(SqliteException cause) : base(cause.Message, cause)
		{
		}
	}

	public sealed class OracleConnection
	{
		private readonly string connectionString;
		internal SqliteConnection Sqlite;

		public OracleConnection() : this(string.Empty)
		{
		}

		public OracleConnection(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public ConnectionState State
		{
			get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
		}

		public void Open()
		{
			DbConnectionStringBuilder settings = new DbConnectionStringBuilder();
			settings.ConnectionString = connectionString;
			string folder = Path.GetFullPath((string)settings["Data Source"]);
			string own = Path.Combine(folder, settings["User ID"] + ".db");
			try
			{
				Sqlite = new SqliteConnection("Data Source=" + own + ";FailIfMissing=True");
				Sqlite.Open();
				foreach (string file in Directory.GetFiles(folder, "*.db"))
				{
					if (file == own)
						continue;
					SqliteCommand attach = Sqlite.CreateCommand();
					attach.CommandText = "ATTACH DATABASE :file AS \"" + Path.GetFileNameWithoutExtension(file).Replace("\"", "\"\"") + "\"";
					attach.Parameters.AddWithValue(":file", file);
					attach.ExecuteNonQuery();
				}
			}
			catch (SqliteException e)
			{
				throw new OracleException(e);
			}
		}

		public void Close()
		{
			if (Sqlite != null)
				Sqlite.Close();
		}

		public OracleCommand CreateCommand()
		{
			return new OracleCommand(null, this);
		}
	}

	public sealed class OracleParameter
	{
		internal readonly string ParameterName;

		internal OracleParameter(string name)
		{
			ParameterName = name;
		}

		public ParameterDirection Direction { get; set; }

		public object Value { get; set; }
	}

	public sealed class OracleParameterCollection : List<OracleParameter>
	{
		/// <summary>
		/// The OracleType argument is ignored and the parameter gets no type.
		/// System.Data.OracleClient types the new parameter by it.
		/// </summary>
		public OracleParameter Add(string name, OracleType type)
		{
			OracleParameter parameter = new OracleParameter(name);
			Add(parameter);
			return parameter;
		}
	}

	public sealed class OracleCommand
	{
		private readonly OracleParameterCollection parameters = new OracleParameterCollection();

		public OracleCommand(string commandText, OracleConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public string CommandText { get; set; }

		public CommandType CommandType { get; set; }

		public OracleConnection Connection { get; set; }

		public OracleParameterCollection Parameters
		{
			get { return parameters; }
		}

		public int ExecuteNonQuery()
		{
			try
			{
				return ToSqlite().ExecuteNonQuery();
			}
			catch (SqliteException e)
			{
				throw new OracleException(e);
			}
		}

		public OracleDataReader ExecuteReader()
		{
			try
			{
				return new OracleDataReader(ToSqlite().ExecuteReader());
			}
			catch (SqliteException e)
			{
				throw new OracleException(e);
			}
		}

		/// <summary>The same statement on the connection's SQLite database; :name binds the parameter "name".</summary>
		internal SqliteCommand ToSqlite()
		{
			SqliteCommand command = Connection.Sqlite.CreateCommand();
			command.CommandText = CommandText;
			foreach (OracleParameter parameter in parameters)
			{
				// Output parameters are never bound and get no value after execution, whereas
				// System.Data.OracleClient fills them in. CommandType is ignored too, so a
				// stored-procedure command runs its text as SQL.
				if (parameter.Direction != ParameterDirection.Output)
					command.Parameters.AddWithValue(":" + parameter.ParameterName, parameter.Value);
			}
			return command;
		}
	}

	public sealed class OracleDataReader
	{
		private readonly SqliteDataReader reader;

		internal OracleDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			try
			{
				return reader.Read();
			}
			catch (SqliteException e)
			{
				throw new OracleException(e);
			}
		}

		public string GetString(int i)
		{
			return reader.GetString(i);
		}

		public void Close()
		{
			reader.Close();
		}
	}

	public sealed class OracleDataAdapter
	{
		public OracleDataAdapter()
		{
		}

		public OracleDataAdapter(OracleCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}

		public OracleCommand SelectCommand { get; set; }

		public int Fill(DataSet dataSet)
		{
			try
			{
				return new SqliteDataAdapter(SelectCommand.ToSqlite()).Fill(dataSet);
			}
			catch (SqliteException e)
			{
				throw new OracleException(e);
			}
		}
	}
}
