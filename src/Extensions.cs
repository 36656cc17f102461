/*
 * Collects extension methods used across the app: localizing GUI labels, instantiating prefabs
 * from Resources, turning a route into a scene name, turning DataTable rows or arbitrary objects
 * into typed entities, and applying insert, update, delete or sync to every entity of an array.
 * hydrate is the bridge from Database.query to typed results. It turns each row into a
 * column-to-value dictionary and lets JsonFx build the objects from the serialized JSON. The array
 * methods return the summed per-entity counts and treat a null array as zero.
 */
using System;
using System.Data;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

////////////////////////////////////////////////////////////////////////////////////////////////////

public static class Extensions
{	
	/* Methods */

	//
	// IGUI ELEMENT EXTENSIONS
	//
	
		public static void localize(this iGUI.iGUILabel label, string @string)
		{
			Extensions.localize(label.label, @string);
		}
	
		public static void localize(this GUIContent label, string @string)
		{
			// The text comes from Language.getString, which falls back to the key itself when no
			// translation is found.
			label.text = Language.getString(@string);
		}


	//
	// START CONVERSION OF COMPONENTS to USE PREFABS
	//

		public static T loadPrefab<T>( this MonoBehaviour monoBehaviour, string path )
		{
			Type T1 = typeof(T);
			// Load looks up the asset by path and by type T, and the clone is converted to T.
			T element = (T)Convert.ChangeType(UnityEngine.Object.Instantiate(Resources.Load(path, T1)), T1);

			// Only ListBoxPrefabTile clones get their path recorded. For any other T the
			// conversion throws, and the empty catch returns the clone unchanged.
			try
			{
				// Set path of prefab if the prefab is a ListBoxPrefabTile
				ListBoxPrefabTile listBoxPrefabTile = (ListBoxPrefabTile) Convert.ChangeType(element, T1);
				listBoxPrefabTile.setPrefabPath( path );
			}
			catch
			{
			}

			return element;
		}

		//
		// HANDLE SPECIFIC DATA TYPES OF LISTBOX
		//

			public static T loadPrefab<T>( this ListBoxPrefabTile monoBehaviour, string path ) where T : ListBoxPrefabTile
			{
				// This overload is chosen over the MonoBehaviour one when it is called on a
				// ListBoxPrefabTile. Its constraint lets the path be set without a conversion
				// check.
				Type T1 = typeof(T);
				T element = (T)UnityEngine.Object.Instantiate(Resources.Load(path, T1));

				// Set path of prefab
				element.setPrefabPath( path );

				return element;
			}

		//
		// END PREFAB CONVERSION
		//

	/* BaseEntity Callbacks */
	
	public static void onPopulate(this BaseEntity[] entities, BaseEntity.OnPopulated handler)
	{
		// The handler runs at once, on the same thread, with the array passed in.
		handler(entities);
	}

    //
    // TRANSITION METHODS
    //
        public static string toScene(this string route)
        {
            // Drops the last path segment and joins the rest with underscores, e.g.
            // "jobs/list/show" becomes "jobs_list". A route with no slash gives an empty string.
            string[] segments = route.Split("/".ToCharArray());
            string scene = string.Join("_", segments, 0, segments.Length-1);
            return scene;
        }
	
	/////////////////////////////////////////////////////////
	
	public static T[] hydrate<T>(this DataTable table)
	{
		List<string> fields = new List<string>();
		for(int i = 0; i < table.Columns.Count; i++)
		{
			fields.Add(table.Columns[i].ColumnName);
		}
		
		List<Dictionary<string,object>> results = new List<Dictionary<string, object>>();
        for (int r=0; r<table.Rows.Count; r++)
        {

            Dictionary<string,object> row = new Dictionary<string, object>();
			foreach(string field in fields)
			{
				
				object value = table.Rows[r][field];
				// DBNull becomes null, so the JSON carries null rather than a DBNull object.
				if(DBNull.Value.Equals(value)) {
					value = null;
				}
				
				row.Add(field, value);
			}
            results.Add(row);
        }
		
		// Serializing the dictionaries and reading them back as T[] lets JsonFx match keys to T's
		// members. A table with no rows yields an empty array.
		return JsonReader.Deserialize<T[]>(JsonWriter.Serialize(results));
	}
	
	public static T toEntity<T>(this object @object)
	{
		// Uses the same JSON round trip for a single object, such as a dictionary taken from a
		// response.
		return JsonReader.Deserialize<T>(JsonWriter.Serialize(@object));
	}
	
	/* Spread operation methods */
	
	public static int insert(this BaseEntity[] entities) 
	{
		int count = 0;
		// The null check returns 0 before any entity is touched.
		if(entities == null) return 0;
		
		foreach(var entity in entities) {
			count += entity.insert();
		}
		return count;
	}
	
	
	public static int update(this BaseEntity[] entities) 
	{
		int count = 0;
		if(entities == null) return 0;
		
		foreach(var entity in entities) {
			count += entity.update();
		}
		return count;
	}
	
	public static int delete(this BaseEntity[] entities, string where = null)
	{
		int count = 0;
		if(entities == null) return 0;
		
		foreach(var entity in entities) {
			// The same where text is passed to every entity's delete.
			count += entity.delete(where);
		}
		return count;
	}
	
	public static int sync(this BaseEntity[] entities)
	{
		int count = 0;
		if(entities == null) return 0;
		
		foreach(var entity in entities) {
			count += entity.sync();
		}
		return count;
	}
	
}
