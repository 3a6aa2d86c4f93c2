/*
 * Groups the Cosmos DB endpoint, access key and database name with the names of the containers
 * that different kinds of data are kept in.
 */
namespace Renbevia.Shared.Configuration;

public class CosmosOptions
{
    public string Endpoint { get; set; }

    public string Key { get; set; }

    public string DatabaseName { get; set; }

    public string ContainerName { get; set; }

    public string UsersContainerName { get; set; }

    public string PetriContainerName { get; set; }

    public string ChargesContainerName { get; set; }
}
