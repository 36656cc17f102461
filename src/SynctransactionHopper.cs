using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues forward-sync transactions and sends them to the server as one batch. Entities that fail
/// are released so they can be retried later.
/// </summary>
public class SynctransactionHopper : MonoBehaviour {

    private static SynctransactionHopper _instance;
    float currentTime;
    /// <summary>
    /// Neither field is read by the code shown here. Sending happens only when propagate is called.
    /// </summary>
    float sendInterval = 5f;


    static List<SyncTransaction> syncTransactions = new List<SyncTransaction>();

    void Start() {

        _instance = this;

    }

    /**
     * Sends the accumulated forward sync transactions, then clears the persisting
     * syncTransactions collection.
     */
    public static void propagate() {

        // Add, remove and propagate all lock on the same list so a batch is never taken while
        // another caller is changing it.
        lock (syncTransactions) {

            if (syncTransactions.Count == 0)
                return;

            if (ScratchBehaviour.ShowDebug) {
                Debug.Log("Propagating sync transactions...");
            }

            // Copy contents so list can be cleared out. (Pass by reference)
            List<SyncTransaction> transactionCache = new List<SyncTransaction>();

            transactionCache.AddRange(syncTransactions);
            syncTransactions.Clear();

            // Requires a Start to have run first, because _instance is null until then.
            _instance.StartCoroutine(Router.syncForward(transactionCache, _instance.onResponse));

            if (ScratchBehaviour.ShowDebug) {
                Debug.Log("Propagating complete.");
            }

        }

    }

    /**
     * Wrapper to add a SyncTransaction to the collection.
     */
    public static void add(SyncTransaction transaction) {

        lock (syncTransactions) {

            syncTransactions.Add(transaction);
        }

    }

    /**
     * Wrapper to remove a SyncTransaction from the collection.
     */
    public static void remove(SyncTransaction transaction) {

        lock (syncTransactions) {

            syncTransactions.Remove(transaction);

        }

    }

    private void onResponse(Response response, List<SyncTransaction> transactions) {

        // A null response (a failed re-sign-in) or data field means the whole batch failed. No
        // entity is removed, and the transactions are not put back in the queue.
        if (response == null || response.data == null) {

            // reset the is_busy flag on all entities that hangs off the transactions that failed so they can attempt to resync again later.
            foreach (var transaction in transactions) {

                transaction.entity.setIsBusy(0);

            }
            return;

        }

        foreach (var transaction in transactions) {

            var entity = transaction.entity;

            // Looks up each result by transaction id. A batch answer that has no entry for one of
            // the ids throws, and the remaining transactions are not processed.
            entity.onForwardSync(Extensions.toEntity<Response>(response.data[entity.transaction_id.ToString()]));

        }

    }

}
