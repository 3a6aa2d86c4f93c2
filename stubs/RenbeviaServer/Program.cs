// Stand-in for the Renbevia server (see README, "Stand-ins"): serves the routes that Renbevia.Sdk
// calls, keeping everything in memory.
RenbeviaServer.StandIn.Create(args).Run();
