/*
 * Checks how Utilities turns RestSharp responses into results: the JSON parser maps the HTTP
 * status to a ResultType code and deserializes the body into the value, while the bool parser
 * reports a true or false value alongside a code. Each test builds its responses locally through
 * the Response helper, so no server is started.
 */
using System;
using System.Net;
using Installer.Client.ApiClient;
using Installer.Models.Responses;
using RestSharp;
using Xunit;

namespace Installer.Tests
{
	public class UtilitiesTests
	{
		/// <summary>
		/// ContentLength follows the content and is zero when it is null, so a body-less response
		/// also reports no length.
		/// </summary>
		private static RestResponse Response(HttpStatusCode status, string? content = null)
		{
			return new RestResponse(new RestRequest())
				{ StatusCode = status, Content = content, ContentLength = content?.Length ?? 0 };
		}

		[Fact]
		public void ParseJSONResult_MapsStatusToCode()
		{
			var ok = Utilities.ParseJSONResult<ChannelResponse>(Response(HttpStatusCode.OK, "{\"id\":\"6f9619ff-8b86-d011-b42d-00cf4fc964ff\",\"name\":\"beta\"}"));
			Assert.Equal(ResultType.Ok, ok.Code);
			Assert.Equal("beta", ok.Value!.Name);
			Assert.Equal(Guid.Parse("6f9619ff-8b86-d011-b42d-00cf4fc964ff"), ok.Value.Id);

			// An OK status with no body yields Empty and a null value rather than Ok.
			var empty = Utilities.ParseJSONResult<ChannelResponse>(Response(HttpStatusCode.OK));
			Assert.Equal(ResultType.Empty, empty.Code);
			Assert.Null(empty.Value);

			Assert.Equal(ResultType.NotFound, Utilities.ParseJSONResult<ChannelResponse>(Response(HttpStatusCode.NotFound)).Code);
			Assert.Equal(ResultType.Unauthenticated, Utilities.ParseJSONResult<ChannelResponse>(Response(HttpStatusCode.Unauthorized)).Code);
			Assert.Equal(ResultType.Error, Utilities.ParseJSONResult<ChannelResponse>(Response(HttpStatusCode.InternalServerError)).Code);
		}

		[Fact]
		public void ParseBoolResult_TrueFor200And202Only()
		{
			Assert.True(Utilities.ParseBoolResult(Response(HttpStatusCode.OK)).Value);
			Assert.True(Utilities.ParseBoolResult(Response(HttpStatusCode.Accepted)).Value);

			var missing = Utilities.ParseBoolResult(Response(HttpStatusCode.NotFound));
			Assert.False(missing.Value);
			Assert.Equal(ResultType.NotFound, missing.Code);
			// NoContent (204) is a success status in HTTP, yet it gives Error here.
			Assert.Equal(ResultType.Error, Utilities.ParseBoolResult(Response(HttpStatusCode.NoContent)).Code);
		}
	}
}
