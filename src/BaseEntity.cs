/*
 * Persists entity objects to a local SQLite store by reflecting over their public properties, and
 * tracks whether each row still has to be pushed to the server. insert, update and delete build
 * SQL from property names, and sync chooses among them by checking for a local row and its
 * requires_forward_sync flag. A forward sync locks the row through is_busy and queues deletes on
 * SynctransactionHopper; when the server answers, onForwardSync or onForwardDelete releases or
 * removes the row. Subclasses set tableName in their constructor, and the database methods rely on
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;
using UnityEngine;

public class BaseEntity {

    public delegate void OnForwardSyncSuccess(BaseEntity entity);
    public delegate void OnForwardSyncFail(BaseEntity entity, string reason);
    public delegate void OnPopulated(BaseEntity[] entities);

    public enum ForwardSyncState {

        // There is nothing to sync.
        NoSyncNeeded,
        // Entity is being used. Please wait.
        Busy,
        // This entity requires a parent entity to be synced first.
        RequiresParentSync,
        // Nothing preventing sync.
        OkToSync,
        // Delete is in progress.
        DeleteInProgress


    }

    /// <summary>
    /// Per-type cache of the last local_id handed out, shared by all instances; the first insert of
    /// a type seeds it from the table, and later inserts just increment it.
    /// </summary>
    public static readonly Dictionary<Type, int> nextIds = new Dictionary<Type, int>();
    /// <summary>
    /// Maps a dependent entity type to the column in its table that holds this entity's id; delete
    /// removes matching rows of each listed type first.
    /// </summary>
    [NotDatabaseField]
    public Dictionary<Type, string> dependentTables = new Dictionary<Type, string>();

    /// <summary>
    /// Null makes insert, update and delete log an error and return 0. Being protected, it is not
    /// picked up as a column.
    /// </summary>
    protected string tableName { get; set; }

    /*
	 * Regular columns
	 */
    public int? id { get; set; }
    public int local_id { get; set; }
    public int requires_forward_sync { get; set; }

    int _requiresFowardDelete;
    /// <summary>
    /// Setting 1 also raises requires_forward_sync, so a pending delete always counts as a pending
    /// sync; setting 0 leaves requires_forward_sync as it was.
    /// </summary>
    public int requires_forward_delete {
        get {
            return _requiresFowardDelete;
        }
        set {
            if (value == 1)
                requires_forward_sync = 1;

            _requiresFowardDelete = value;
        }
    }

    public int is_busy { get; set; }

    /// <summary>
    /// Not stored; SyncTransaction writes its batch id here so SynctransactionHopper can find this
    /// entity's part of the server response.
    /// </summary>
    [NotDatabaseField]
    public int transaction_id { get; set; }

    public event OnForwardSyncSuccess onForwardSyncSuccess;
    public event OnForwardSyncFail onForwardSyncFail;


    /*
         * Miscellaneous helper methods
         */
    public class NotDatabaseField : Attribute {
        // properties marked [NotDatabaseField] are left out of database inserts and updates
    }

    public class IgnoreUpdateCommand : Attribute {

    }

    /*
     * Convenience method to start a coroutine within a Router call.
     */
    protected Coroutine StartCoroutine(IEnumerator coroutine) { return Router.instance.StartCoroutine(coroutine); }

    public virtual string getGenericLabel() {
        return null;
    }

    /*
	 * Database Methods
	 */
    public virtual int insert() {

        if (id == null) id = 0;

        Type type = GetType();

        // Example: the cache holds 7 for this type, so local_id becomes 8 with no query. On a
        // first insert, a table MAX of 7 also gives 8, and a failed query gives 1.
        if (nextIds.ContainsKey(type)) {

            local_id = ++nextIds[type];

        } else {

            try {

                local_id = Convert.ToInt32(Database.executeScalar("SELECT MAX(`local_id`) FROM `" + tableName + "`")) + 1;
            }
            catch (Exception) {
                local_id = 1;
            }

            nextIds.Add(type, local_id);
        }


        try {

            if (id == 0) {

                // Stays below zero and below every id in the table: a MIN(id) of -3 gives -4,
                // while a MIN of 12 gives min(0, 12) - 1 = -1. If the query throws, id is -1.
                id = Mathf.Min(0, Convert.ToInt32(Database.executeScalar("SELECT MIN(`id`) FROM `" + tableName + "`"))) - 1;
            }
        } catch {
            id = -1;
        }

        if (tableName == null) {

            Debug.LogError("This entity cannot be inserted into the database, because it has no corresponding local table.");
            return 0;
        }

        // Every public property with a public getter and no [NotDatabaseField] becomes a column,
        // so a new subclass property needs a matching table column or the statement fails and
        // insert returns 0.
        var parameters = type.GetProperties().Where(f => f.GetGetMethod().IsPublic && f.GetCustomAttributes(typeof(NotDatabaseField), false).Length == 0);
        var columns = new List<string>();
        var values = new Dictionary<string, object>();
        string sql = "INSERT INTO `" + tableName + "` ( ";

        foreach (var parameter in parameters) {

            columns.Add("`" + parameter.Name + "`");
            values.Add("@" + parameter.Name, parameter.GetGetMethod().Invoke(this, null));

        }

        sql += string.Join(",", columns.ToArray());
        sql += " ) VALUES ( ";
        sql += string.Join(",", values.Keys.ToArray());
        sql += " );";

        try {
            Database.execute(sql, values);
        } catch (SqliteException sqle) {

            Debug.LogError("Database: " + sqle.Message);
            return 0;
        }

        return local_id;

    }

    /// <summary>
    /// Writes every mapped property to matching rows. A null where matches on id; otherwise where
    /// names a property, and rows are matched on that column holding this entity's current value.
    /// With explicitClause set, where is used as raw SQL and must not be null.
    /// </summary>
    public virtual int update(string where = null, bool explicitClause = false) {
        if (tableName == null) {
            Debug.LogError("This entity cannot be updated, because it has no corresponding local table.");
            return 0;
        }

        Type type = GetType();
        var parameters = type.GetProperties().Where(f => f.GetGetMethod().IsPublic && f.GetCustomAttributes(typeof(NotDatabaseField), false).Length == 0);
        var values = new List<string>();
        var queryVals = new Dictionary<string, object>();
        string sql = "UPDATE `" + tableName + "` SET ";

        foreach (var parameter in parameters) {
            values.Add("`" + parameter.Name + "` = @" + parameter.Name);
            queryVals.Add("@" + parameter.Name, parameter.GetGetMethod().Invoke(this, null));
        }

        if (!explicitClause) {
            if (where == null) {

                where = "`id` = " + id;

            } else {
                PropertyInfo prop = type.GetProperty(where);

                string val;

                // Numeric values go straight into the SQL, null as the literal null:
                // update("local_id") with local_id 5 gives WHERE `local_id` = 5. Other types are
                // bound through @whereValue as strings. where must name a public property, or prop
                // is null and this throws.
                if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?) || prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double)) {

                    val = prop.GetGetMethod().Invoke(this, null) == null ? "null" : prop.GetGetMethod().Invoke(this, null).ToString();

                } else {

                    val = "@whereValue";
                    queryVals[val] = Convert.ToString(prop.GetGetMethod().Invoke(this, null));

                }

                where = "`" + where + "` = " + val;

            }


        }

        if (where == null && explicitClause)
            throw new Exception("You chose to use an explicit where clause, yet WHERE is still null!");

        sql += string.Join(",", values.ToArray());
        sql += " WHERE " + where;

        return Database.execute(sql, queryVals);

    }

    public virtual int delete(string where = null) {


        if (tableName == null) {

            Debug.LogError("This entity cannot be deleted from the database, because it has no corresponding local table.");
            return 0;

        }

        if (where == null) {
            where = "`id` = " + this.id;
        }

        string sql = "DELETE FROM `" + tableName + "` WHERE " + where;

        // Children go first, recursively: each found row runs delete with its own dependentTables,
        // so a chain of dependents is cleared level by level before this row's DELETE runs.
        if (dependentTables.Count > 0) {

            Debug.Log("Database: ** Checking for dependent rows of " + this + " and removing them.");

            foreach (KeyValuePair<Type, string> pair in dependentTables) {

                Type type = pair.Key;
                string foreignKey = pair.Value;

                // A blank instance built by the type's public parameterless constructor supplies
                // the child's table name and its own dependents, which are copied onto each loaded
                // row below.
                BaseEntity ent = (BaseEntity)type.GetConstructor(new Type[] { }).Invoke(new object[] { });
                BaseEntity[] entities = Database.queryEntity<BaseEntity>("SELECT * FROM `" + ent.tableName + "` WHERE `" + foreignKey + "` = " + this.id);

                foreach (BaseEntity entity in entities) {

                    entity.dependentTables = ent.dependentTables;
                    entity.tableName = ent.tableName;
                    entity.delete(null);

                }
            }

        }

        return Database.execute(sql, null);

    }

    /**
     * Selects all rows of type T.
     * */
    public static T[] selectAll<T>() where T : BaseEntity, new() { return selectAll<T>(null); }

    /**
     * Selects all rows of type T and orders the result by the passed column name.
     * */
    public static T[] selectAll<T>(string orderColumn) where T : BaseEntity, new() {

        T t = new T();
        return Database.queryEntity<T>("SELECT * FROM `" + t.tableName + "` ORDER BY `" + (orderColumn ?? "id") + "`");

    }

    /// <summary>
    /// Looks up one row of this entity's table, by id when where is null; with LIMIT 1, an empty
    /// result returns null.
    /// </summary>
    public virtual BaseEntity findLocalRecord<T>(string where = null) where T : BaseEntity {

        if (where == null) {
            where = "`id` = " + id;
        }

        T[] entities = Database.queryEntity<T>("SELECT * FROM `" + tableName + "` WHERE " + where + " LIMIT 1");

        if (entities.Length != 1)
            return null;

        return entities[0];
    }

    /// <summary>
    /// Reconciles this entity with its local row. If no row is found by id, it inserts. If the
    /// stored row is still flagged, that row's forwardSync runs and its state is returned cast to
    /// int. Otherwise rearSync overwrites the row with this entity's values. The int is therefore
    /// insert's local_id, a ForwardSyncState or update's result.
    /// </summary>
    public virtual int sync() {

        var record = findLocalRecord<BaseEntity>();

        if (record == null) {

            Debug.Log("Sync: No local record exists; inserting new entity record.");
            return insert();

        }

        if (record.requires_forward_sync == 1)
            return (int)record.forwardSync();

        return rearSync();

    }

    /// <summary>
    /// Sets the flag in memory and on the row found by local_id; a result other than 1 means no
    /// single row changed, for example when the row was already deleted.
    /// </summary>
    public virtual void setIsBusy(int isBusy) {

        this.is_busy = isBusy;

        int ret = Database.execute("UPDATE `" + tableName + "` SET `is_busy` = " + isBusy + " WHERE `local_id` = " + local_id, null);

        if (ret == 1) {

            if (isBusy == 1) {
                Debug.Log("Database: Locked entity ( " + this + " ) for transport.");
            } else {
                Debug.Log("Database: Entity ( " + this + " ) lock released.");
            }

        } else {
            Debug.LogWarning("Database: Entity ( " + this + " ) is_busy lock toggle failed. Status => " + ret + ". Verify entity was part of a DELETE operation.");
        }

    }

    /// <summary>
    /// Checks run in order: nothing flagged gives NoSyncNeeded, and a held lock gives Busy; only
    /// then is the entity locked. A pending delete is queued and reported as DeleteInProgress.
    /// Otherwise OkToSync is returned with the lock still held, and onForwardSync later releases
    /// it.
    /// </summary>
    public virtual ForwardSyncState forwardSync() {

        if (this.requires_forward_sync != 1 && this.requires_forward_delete != 1)
            return ForwardSyncState.NoSyncNeeded;

        if (this.is_busy == 1)
            return ForwardSyncState.Busy;

        // Locking before the update below matters: update writes is_busy too, so the stored row
        // keeps the lock.
        setIsBusy(1);

        if (this.requires_forward_delete == 1) {

            update("local_id"); // Make sure the ID that we use to identify this entity is set.
            SynctransactionHopper.add(new SyncTransaction(GetType().Name, "delete", this));

            return ForwardSyncState.DeleteInProgress;

        }

        return ForwardSyncState.OkToSync;

    }

    public int rearSync() {

        return update();

    }

    public virtual void onForwardSync(Response response) {

        if (this.requires_forward_delete == 1) {
            onForwardDelete(response);
            return;

        }

        setIsBusy(0);


    }

    /// <summary>
    /// Deleting the row also discards its lock, so the lock is released only when no row was
    /// removed.
    /// </summary>
    public virtual void onForwardDelete(Response response) {

        int ret = delete();

        if (ret == 0)
            setIsBusy(0);

    }

    protected void forwardSyncSuccess() {

        if (onForwardSyncSuccess != null) {

            onForwardSyncSuccess(this);

        }

    }

    protected void forwardSyncFail(string reason = null) {

        if (onForwardSyncFail != null) {

            onForwardSyncFail(this, reason);

        }

    }
}
