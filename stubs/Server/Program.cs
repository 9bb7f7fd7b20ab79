// Starts the stand-in replacement of the maker's API: dotnet run --project stubs/Server [--urls ...] [--DataDir ...]
Calrara.Server.ServerApp.Build(args).Run();
