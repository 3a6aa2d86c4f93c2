namespace Renbevia.Shared.Configuration;

/// <summary>
/// Both writes to each store, while a single read mode still picks one source.
/// </summary>
public enum UsersWriteOptions {
    Cosmos, // Default write mode
    Sql,    // Alternative write mode
    Both    // Write data to both Cosmos and Sql
}
