// The TalneRia gateway client: connects to a gateway server and runs the commands it sends.
using TalneRia.Client;

try
{
    await ClientHost.Create(args).RunAsync();
    return 0;
}
catch (GatewayTargetException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
