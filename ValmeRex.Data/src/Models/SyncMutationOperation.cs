/*
 * The two kinds of sync mutation: upsert or delete.
 */
namespace ValmeRex.Data.Models;

public enum SyncMutationOperation { Upsert, Delete }
