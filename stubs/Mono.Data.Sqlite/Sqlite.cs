// Stands in for Mono.Data.Sqlite (ADO.NET provider for SQLite): thin wrappers handing on to Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data.Common;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
	public class SqliteException : DbException
	{
		public SqliteException(string message, Exception inner) : base(message, inner) {}

		internal static T Run<T>(Func<T> action)
		{
			try { return action(); }
			catch (Ms.SqliteException e) { throw new SqliteException(e.Message, e); }
		}
	}

	public class SqliteConnection : IDisposable
	{
		internal readonly Ms.SqliteConnection inner;

		public SqliteConnection(string connectionString) { inner = new Ms.SqliteConnection(connectionString); }

		public void Open() { SqliteException.Run(() => { inner.Open(); return 0; }); }
		public void Dispose() { inner.Dispose(); }
	}

	public class SqliteParameter
	{
		public string ParameterName;
		public object Value;

		public SqliteParameter(string name, object value) { ParameterName = name; Value = value; }
	}

	public class SqliteCommand : IDisposable
	{
		readonly Ms.SqliteCommand inner;
		public string CommandText;
		/// <summary>
		/// A plain list, unlike the SqliteParameterCollection in Mono.Data.Sqlite; Bound clears the
		/// inner command's parameters and adds this list to it again before each execution.
		/// </summary>
		public readonly List<SqliteParameter> Parameters = new List<SqliteParameter>();

		public SqliteCommand(SqliteConnection connection) { inner = connection.inner.CreateCommand(); }

		Ms.SqliteCommand Bound()
		{
			inner.CommandText = CommandText;
			inner.Parameters.Clear();
			foreach (SqliteParameter p in Parameters)
				inner.Parameters.AddWithValue(p.ParameterName, p.Value is Enum ? Convert.ToInt64(p.Value) : p.Value ?? DBNull.Value);
			return inner;
		}

		public void Prepare() { SqliteException.Run(() => { Bound().Prepare(); return 0; }); }
		public int ExecuteNonQuery() { return SqliteException.Run(() => Bound().ExecuteNonQuery()); }
		public object ExecuteScalar() { return SqliteException.Run(() => Bound().ExecuteScalar()); }
		public SqliteDataReader ExecuteReader() { return new SqliteDataReader(SqliteException.Run(() => Bound().ExecuteReader())); }
		public void Dispose() { inner.Dispose(); }
	}

	public class SqliteDataReader : IDisposable
	{
		readonly Ms.SqliteDataReader inner;

		internal SqliteDataReader(Ms.SqliteDataReader reader) { inner = reader; }

		public int FieldCount { get { return inner.FieldCount; } }
		public object this[int i] { get { return inner.GetValue(i); } }
		public string GetName(int i) { return inner.GetName(i); }
		public bool Read() { return SqliteException.Run(() => inner.Read()); }
		public void Close() { inner.Close(); }
		public void Dispose() { inner.Dispose(); }

		// By the column's declared type (SQLite affinity rules), else the first row's value type; otherwise object.
		public Type GetFieldType(int i)
		{
			string declared = inner.GetDataTypeName(i).ToUpperInvariant();
			if (declared.Contains("INT")) return typeof(long);
			if (declared.Contains("CHAR") || declared.Contains("CLOB") || declared.Contains("TEXT")) return typeof(string);
			if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB")) return typeof(double);
			return typeof(object);
		}
	}
}
