// Stand-in for the WinWeigh weighing terminal (see README, "Stand-ins"): a scale and a display on
// loopback TCP. Start: dotnet run --project stubs/WinWeigh -- [port]   (default 5100)
var terminal = WinWeigh.Terminal.Start(args.Length > 0 ? int.Parse(args[0]) : 5100);
Console.WriteLine($"WinWeigh terminal stand-in listening on 127.0.0.1:{terminal.Port}");
await Task.Delay(Timeout.Infinite);
