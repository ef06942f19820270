// A stand-in for the update server, which can't be had here: kept in memory, with only the routes
// that the client library calls, under /api. A request whose apiKey header is not the server's key
// gets 401; an unknown ID gets 404; a 200 with no body is what the library reads as Empty.
using Installer.Models.Requests;
using Installer.Models.Responses;

namespace UpdateServer
{
	/// <summary>
	///     Starts the update server's stand-in.
	/// </summary>
	public static class Server
	{
		/// <summary>
		///     Starts the server.
		/// </summary>
		/// <param name="url">Address to listen on, such as http://127.0.0.1:5000.</param>
		/// <param name="apiKey">The key every request must carry.</param>
		/// <returns>The started app; its Store service holds the data.</returns>
		public static async Task<WebApplication> StartAsync(string url, string apiKey)
		{
			WebApplicationBuilder builder = WebApplication.CreateBuilder();
			builder.WebHost.UseUrls(url);
			builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
			builder.Services.AddSingleton<Store>();
			WebApplication app = builder.Build();
			Store store = app.Services.GetRequiredService<Store>();

			app.Use(async (context, next) =>
			{
				if (context.Request.Headers["apiKey"] == apiKey)
					await next(context);
				else
					context.Response.StatusCode = StatusCodes.Status401Unauthorized;
			});

			RouteGroupBuilder api = app.MapGroup("/api");

			api.MapGet("access/get/{id:guid}", (Guid id) => Found(store.AccessCodes.GetValueOrDefault(id)));
			api.MapGet("access/get/all", () => store.AccessCodes.Values.ToList());
			api.MapPost("access/create", (AccessCodeResponse code) =>
			{
				if (code.Id == Guid.Empty) code.Id = Guid.NewGuid();
				return store.AccessCodes[code.Id] = code;
			});
			api.MapDelete("access/delete/{id:guid}", (Guid id) => Done(store.AccessCodes.Remove(id)));

			api.MapGet("channel/get/{id:guid}", (Guid id) => Found(store.Channels.GetValueOrDefault(id)));
			api.MapGet("channel/get/all", () => store.Channels.Values.ToList());
			api.MapPost("channel/create", (CreateChannelRequest req) =>
			{
				ChannelResponse channel = new() { Id = Guid.NewGuid(), Name = req.Name };
				return store.Channels[channel.Id] = channel;
			});
			api.MapDelete("channel/delete/{id:guid}", (Guid id) => Done(store.Channels.Remove(id)));

			api.MapGet("product/get/{id:guid}", (Guid id) => Found(store.Products.GetValueOrDefault(id)));
			api.MapGet("product/get/all", () => store.Products.Values.ToList());
			api.MapPost("product/create", (CreateProductRequest req) =>
			{
				ProductResponse product = new() { Id = Guid.NewGuid(), Name = req.Name };
				return store.Products[product.Id] = product;
			});
			api.MapDelete("product/delete/{id:guid}", (Guid id) => Done(store.RemoveProduct(id)));
			api.MapPost("product/relate/{productId:guid}/{neededId:guid}", (Guid productId, Guid neededId) =>
			{
				if (!store.Products.TryGetValue(productId, out ProductResponse? product) || !store.Products.ContainsKey(neededId))
					return Results.NotFound();
				if (!product.Needs.Contains(neededId)) product.Needs.Add(neededId);
				return Results.Ok();
			});
			api.MapPost("product/unrelate/{productId:guid}/{neededId:guid}", (Guid productId, Guid neededId) =>
				Done(store.Products.TryGetValue(productId, out ProductResponse? product) && store.Products.ContainsKey(neededId)
					&& product.Needs.Remove(neededId)));
			VersionRoutes.Map(api, store);
			FileRoutes.Map(api, store);

			await app.StartAsync();
			return app;
		}

		/// <summary>
		///     The value, or 404 when there is none.
		/// </summary>
		internal static IResult Found<T>(T? value)
		{
			return value is null ? Results.NotFound() : Results.Ok(value);
		}

		/// <summary>
		///     A 200 with no body when it was done, otherwise 404.
		/// </summary>
		internal static IResult Done(bool done)
		{
			return done ? Results.Ok() : Results.NotFound();
		}
	}
}
