// Stand-in of the app's backend server (which cannot be had here), in-memory.
// dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
MivoVan.Server.BackendServer.Create(args).Run();
