using System;
using System.Linq;
using System.Threading.Tasks;
using Installer.Client.ApiClient;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Installer.Tests
{
	/// <summary>
	///     Starts the update server's stand-in on a free loopback port, with the key of UPDATECTL_API_KEY.
	/// </summary>
	public class ServerFixture : IAsyncLifetime
	{
		public const string Key = "test-key";

		public WebApplication App { get; private set; } = null!;

		public Connection Conn { get; private set; } = null!;

		public async Task InitializeAsync()
		{
			Environment.SetEnvironmentVariable("UPDATECTL_API_KEY", Key);
			App = await UpdateServer.Server.StartAsync("http://127.0.0.1:0", Utilities.GetApiKey());
			Conn = new Connection { Url = App.Urls.First() + "/api", ApiKey = Utilities.GetApiKey() };
		}

		public Task DisposeAsync()
		{
			return App.StopAsync();
		}
	}
}
