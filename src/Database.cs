/*
 * Gives the app a local SQLite store. Start builds the database path under Unity's persistent data
 * folder and loads the schema text, and the static methods then read and write that file. Every
 * call opens its own connection from the stored path, runs one statement and disposes the
 * connection, so Start must have run before any static method is used. query returns rows as a
 * DataTable, queryEntity passes them to the hydrate extension to build typed objects, execute runs
 * statements with optional named parameters, and executeScalar reads a single value.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Mono.Data.Sqlite;
using System.Data;

////////////////////////////////////////////////////////////////////////////////////////////////////

public class Database : MonoBehaviour {
	
	public const int DB_VERSION = 0;

	public static string databaseDir;
	public static string databaseFile;
	
	public static string sqlSchema;
	
	///////////
	
	private static string db;
	
	private static SqliteConnection connection;
	private static SqliteCommand command;
	private static SqliteDataReader dataReader;
	
	public TextAsset sqlightSchema;
	
	/////////////////////////////////////////////////////////
	
	// Use this for initialization
	void Start () {
		
		// Keeps this component alive across scene changes.
		DontDestroyOnLoad(this);
		
		// CreateDirectory also succeeds when the folder already exists, so this runs the same way
		// on every launch.
		databaseDir = Directory.CreateDirectory(Application.persistentDataPath +
			Path.DirectorySeparatorChar +
			"Database").FullName;
		Debug.Log("Data directory: "+databaseDir+" => Exists? "+Directory.Exists(databaseDir));
		
		databaseFile = databaseDir +
			Path.DirectorySeparatorChar +
			"qr.s3db";
		Debug.Log("Database File: "+databaseFile+" => Exists? "+File.Exists(databaseFile));
		
		// sqlightSchema must be assigned in the Inspector; otherwise reading its text throws here.
		sqlSchema = sqlightSchema.text;
	
	}

	/* GLOBAL METHODS */
	
	public static User getCurrentUser()
	{
		try {
			// Exactly one row with is_linked = 0 counts as the current user. Zero or several rows
			// give null, as does any exception from the query or the hydration.
			User[] users = Database.queryEntity<User>("SELECT * FROM `users` WHERE `is_linked` = 0");
			return (users.Length == 1)? users[0]: null;
		} catch {
			return null;	
		}
	}

	
	public static DataTable query(string query)
	{
		
		// The connection string is rebuilt from databaseFile on each call, so it follows any later
		// change to that static path.
		db = "Data Source="+databaseFile;
		
		using (DataTable dataTable = new DataTable())
		{
			using (connection = new SqliteConnection(db)) {
				connection.Open();
				using (command = new SqliteCommand(connection)) {
    				command.CommandText = query;
					// Columns and rows are filled while the connection is still open, because the
					// reader needs it.
					Database.fillDataTable(command, dataTable);
					
					return dataTable;
				}
			}
		}
	}
	
	private static void fillDataTable(SqliteCommand command, DataTable dataTable)
	{
		// Populate everything
        SqliteDataReader reader = command.ExecuteReader();

        int fieldCount = reader.FieldCount;

        for (int i = 0; i < fieldCount; i++)
        {
        	// Read name and type of column
            dataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
        }


        // Read values in datatable
        dataTable.BeginLoadData();

        // One buffer is reused for every row. BeginLoadData above suspends notifications, index
        // upkeep and constraints until EndLoadData.
        object[] values = new object[fieldCount];

        while (reader.Read())
        {
        	// Place each value in field
            for (int i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
            }
			
            dataTable.Rows.Add(values);
        }
        dataTable.EndLoadData();

        // Close
        reader.Close();
        reader.Dispose();
	}
	
	/// <summary>
	/// Parameters are bound by their dictionary keys, which must match the names used in the SQL
	/// text. When parameters are given, the command is prepared before it runs. Returns the
	/// affected row count reported by ExecuteNonQuery.
	/// </summary>
	public static int execute(string query, Dictionary<string, object> parameters = null)
	{
		
		db = "Data Source="+databaseFile;
		int affected = 0;
		
		using(connection = new SqliteConnection(db)) {
			connection.Open();
			using(command = new SqliteCommand(connection)) {
				command.CommandText = query;
				if(parameters != null) {
					foreach(var item in parameters)
					{
						command.Parameters.Add(new SqliteParameter(item.Key, item.Value));
					}
					command.Prepare();
				}
				affected = command.ExecuteNonQuery();
			}
		}
		
		return affected;
	}
	
	public static object executeScalar(string query)
	{
		db = "Data Source="+databaseFile;
		object value = null;
		
		using(connection = new SqliteConnection(db))
		{
			connection.Open();
			using(command = new SqliteCommand(connection))
			{
				command.CommandText = query;
				// Returns the first column of the first row, or null when the query yields no
				// rows.
				value = command.ExecuteScalar();
			}
		}
		
		return value;
	}
	
	public static T[] queryEntity<T>(string querySQL)
	{
		// Hydration maps columns to members by name through a JSON round trip, so the column names
		// and aliases in the SELECT decide which fields of T get filled.
		return Database.query(querySQL).hydrate<T>();
	}

}
