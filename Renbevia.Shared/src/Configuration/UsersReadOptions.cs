namespace Renbevia.Shared.Configuration {
    /// <summary>
    /// Cosmos is the first member, so an unset value reads from Cosmos.
    /// </summary>
    public enum UsersReadOptions {
        Cosmos, // Default read mode
        Sql     // Alternative read mode
    }
}
