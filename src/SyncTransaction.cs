/// <summary>
/// One queued forward-sync operation, which is either a change or a delete of a single entity.
/// </summary>
public class SyncTransaction {

    /// <summary>
    /// Static counter, so ids are unique only for this run of the app and start again at 1 after a
    /// restart.
    /// </summary>
    private static int nextTransactionId = 1;
    public int transactionId { get; set; }
    public string entityType { get; set; }
    public string operation { get; set; }
    public BaseEntity entity { get; set; }

    public SyncTransaction(string entityType, string operation, BaseEntity entity) {

        this.entityType = entityType;
        this.operation = operation;
        this.entity = entity;

        var contextId = nextTransactionId++;

        // NOTE: saved on the entity so the server response can be matched to it
        entity.transaction_id = contextId;

        this.transactionId = contextId;

    }

}
