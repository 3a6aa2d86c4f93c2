/*
 * Three-valued health check outcome; NewConnection is the default value 0.
 */
namespace TalneRia.Shared;

public enum HealthCheckResult
{
    NewConnection,
    ExistingConnection,
    DeviceAlreadyConnected,
}
