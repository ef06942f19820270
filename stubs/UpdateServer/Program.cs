// Starts the update server's stand-in on the address of --urls, with the key of UPDATECTL_API_KEY.
using Installer.Client.ApiClient;
using UpdateServer;

string url = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:5000";
WebApplication app = await Server.StartAsync(url, Utilities.GetApiKey());
await app.WaitForShutdownAsync();
