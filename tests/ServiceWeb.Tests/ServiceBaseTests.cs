/*
 * Tests ServiceClientToken against a LoopbackServer whose reply is fixed or computed from the
 * request. Each test makes one or two calls, then checks the parsed response and what the server
 * recorded: the method, the path and query, and the body. Other tests cover how HTTP errors are
 * mapped, the single retry on an invalid-token 401, and that no request is sent without a token.
 */
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Config;
using CourseDesign.Model.JsonBase;
using Xunit;

namespace ServiceWeb.Tests
{
    /// <summary>
    /// The business API client as the course-design programs use it: ServiceClientToken over AbstractServiceBase.
    /// </summary>
    public class ServiceBaseTests
    {
        /// <summary>
        /// Points the client's ServiceUrl at the loopback server and gives no FFmpeg path.
        /// </summary>
        class Config : IConfigService
        {
            readonly string _url;
            public Config(string url) => _url = url;
            public AppSettingInfo GetConfig() => new AppSettingInfo { ServiceUrl = _url };
            public string GetFFmpegPath() => null;
        }

        /// <summary>
        /// The token defaults to tk1, and passing null leaves the client without one.
        /// </summary>
        static ServiceClientToken Client(LoopbackServer server, string token = "tk1") =>
            new ServiceClientToken(new LoginInfo { Param = new LoginResultParam { Token = token } }, new Config(server.Address));

        [Fact]
        public async Task Get_adds_version_and_token_and_reads_the_result()
        {
            using (var server = new LoopbackServer((req, body) => (200, "{\"status\":0,\"message\":\"ok\",\"result\":\"r1\"}")))
            {
                var json = await Client(server).GetWebService<Json_ResponseResultBase<string>>("file/config", new Hashtable { { "id", "7" } });

                // A status of 0 in the body is read as ResponseStatus.Success.
                Assert.Equal(ResponseStatus.Success, json.Status);
                Assert.Equal("r1", json.Result);
                // Single also checks that exactly one request was made.
                var url = server.Requests.Single().url;
                Assert.StartsWith("/file/config?", url);
                Assert.Contains("version=V1.0", url);
                Assert.Contains("access_token=tk1", url);
                Assert.Contains("id=7", url);
            }
        }

        [Fact]
        public async Task Json_post_and_put_send_the_body_with_the_token_in_the_query()
        {
            // The reply puts the request body back as the result, so the posted id comes back as
            // the user's Id.
            using (var server = new LoopbackServer((req, body) => (200, "{\"status\":0,\"result\":" + body + "}")))
            {
                var client = Client(server);
                var posted = await client.PostJsonWebService<Json_ResponseResultBase<UserInfo>>("file", "{\"id\":\"a1\"}");
                var put = await client.PutJsonWebService<Json_ResponseBase>("file", "{}");

                Assert.Equal("a1", posted.Result.Id);
                Assert.Equal(ResponseStatus.Success, put.Status);
                // The calls are awaited in turn, so the queue holds the POST first and then the
                // PUT.
                var sent = server.Requests.ToArray();
                Assert.Equal("POST", sent[0].method);
                Assert.Equal("PUT", sent[1].method);
                Assert.All(sent, r => Assert.Contains("access_token=tk1", r.url));
            }
        }

        [Fact]
        public async Task A_token_with_url_characters_reaches_the_server_unchanged()
        {
            using (var server = new LoopbackServer((req, body) => (200, "{\"status\":0}")))
            {
                await Client(server, "a+b/c=").PostJsonWebService<Json_ResponseBase>("file", "{}");

                // ParseQueryString decodes the value. It only equals the token if the client
                // encoded '+', '/' and '=', and otherwise '+' would come back as a space.
                var query = System.Web.HttpUtility.ParseQueryString(server.Requests.Single().url.Split('?')[1]);
                Assert.Equal("a+b/c=", query["access_token"]);
            }
        }

        [Fact]
        public async Task Form_post_sends_the_token_in_the_form()
        {
            using (var server = new LoopbackServer((req, body) => (200, "{\"status\":0}")))
            {
                await Client(server).PostWebService<Json_ResponseBase>("login", new Hashtable { { "name", "n" } });

                var body = server.Requests.Single().body;
                // In a form post the token and version are sent in the body and not in the query.
                Assert.Contains("access_token=tk1", body);
                Assert.Contains("version=V1.0", body);
                Assert.Contains("name=n", body);
            }
        }

        [Theory]
        [InlineData(500, "操作失败，请重试")]
        [InlineData(404, "无效请求")]
        [InlineData(408, "请求超时，请重试")]
        public async Task An_http_error_is_mapped_to_InnerError(int status, string message)
        {
            // The body is an empty object, so the message comes from the HTTP status alone.
            using (var server = new LoopbackServer((req, body) => (status, "{}")))
            {
                var json = await Client(server).GetWebService<Json_ResponseBase>("file");

                Assert.Equal(ResponseStatus.InnerError, json.Status);
                Assert.Equal(message, json.Message);
            }
        }

        [Fact]
        public async Task An_invalid_token_401_is_tried_once_more()
        {
            int calls = 0;
            // The reply runs on the server's thread, so the counter is incremented atomically. The
            // first call gets a 401 carrying invalid_token, and later calls get 200.
            using (var server = new LoopbackServer((req, body) => Interlocked.Increment(ref calls) == 1
                ? (401, "{\"invalid_token\":\"error\",\"msg\":\"expired\"}")
                : (200, "{\"status\":0,\"result\":\"again\"}")))
            {
                var json = await Client(server).GetWebService<Json_ResponseResultBase<string>>("file");

                Assert.Equal("again", json.Result);
                // Exactly two requests means a single retry.
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public async Task Another_401_is_not_retried()
        {
            // A 401 without invalid_token is mapped to InnerError and is not retried.
            using (var server = new LoopbackServer((req, body) => (401, "{\"error\":\"denied\"}")))
            {
                var json = await Client(server).GetWebService<Json_ResponseBase>("file");

                Assert.Equal(ResponseStatus.InnerError, json.Status);
                Assert.Single(server.Requests);
            }
        }

        [Fact]
        public async Task Without_a_token_nothing_is_sent()
        {
            using (var server = new LoopbackServer((req, body) => (200, "{\"status\":0}")))
            {
                var json = await Client(server, token: null).GetWebService<Json_ResponseBase>("file");

                Assert.Equal(ResponseStatus.InnerError, json.Status);
                // With a null token the call fails with InnerError before anything reaches the
                // server.
                Assert.Empty(server.Requests);
            }
        }
    }
}
