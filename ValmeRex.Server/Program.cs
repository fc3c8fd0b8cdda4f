using ValmeRex.Server;

var builder = WebApplication.CreateBuilder(args);
builder.AddValmeRexServer();

var app = builder.Build();
await app.PrepareDatabaseAsync();
app.MapValmeRexServer();
app.Run();

/// <summary>Entry point; public so that the tests can host the server in-process.</summary>
public partial class Program;
