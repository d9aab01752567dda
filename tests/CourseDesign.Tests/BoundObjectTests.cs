/*
 * Checks three things the page's bound object relies on, without a browser. The first is a
 * key/value cache that persists across fresh instances under a redirected config home. The second
 * is the callbacks that hand the page one JSON string of code, data and msg. The third is a
 * request handler chain, resolved from an Autofac container through the static service locator,
 * that adds the login token as the Authorization header according to the request's origin. Small
 * fakes stand in for the CefSharp callback and request and record what is passed to them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CefSharp;
using CommonServiceLocator;
using CourseDesign.BoundObject;
using CourseDesign.Common;
using CourseDesign.Handler;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;
using CourseDesign.Service;
using Newtonsoft.Json.Linq;
using ServiceWeb;
using Xunit;

namespace CourseDesign.Tests
{
    /// <summary>
    /// What the page's bound object (localJs) rests on and Mono can load: its cache, its callbacks to the page and the
    /// token its requests carry. (The bound object itself holds the WPF browser and window, which Mono can't load.)
    /// </summary>
    public class BoundObjectTests
    {
        /// <summary>
        /// Records the first argument of each call, parsed as a JSON object, and always reports
        /// success back to the caller.
        /// </summary>
        class Callback : IJavascriptCallback
        {
            public List<JObject> Calls { get; } = new List<JObject>();

            public Task<JavascriptResponse> ExecuteAsync(params object[] parms)
            {
                Calls.Add(JObject.Parse((string)parms[0]));
                return Task.FromResult(new JavascriptResponse { Success = true });
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Holds only a URL and a header collection. The handler under test writes Authorization
        /// into Headers, which starts empty, so a request that gets no token reads back as null.
        /// </summary>
        class Request : IRequest
        {
            public string Url { get; set; }
            public NameValueCollection Headers { get; set; } = new NameValueCollection();
        }

        [Fact]
        public void Cache_value_set_by_the_page_is_read_back()
        {
            // A fresh folder per run, so nothing cached by an earlier run can answer the reads
            // below.
            var home = Path.Combine(Path.GetTempPath(), "course-design-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                // Each step uses a new CourseDesignCache, so the value read back must come from
                // what was stored, not from one instance's fields. The second write to the same
                // key replaces c42 with c43.
                new CourseDesignCache().SetCache(new CourseDesignCacheInfo { Key = "lastCourse", Value = "c42" });
                new CourseDesignCache().SetCache(new CourseDesignCacheInfo { Key = "lastCourse", Value = "c43" });

                Assert.Equal("c43", new CourseDesignCache().GetCache("lastCourse").Value);
                // An unknown key gives an entry that echoes the key with a null value, not a null
                // entry.
                var missing = new CourseDesignCache().GetCache("nothing");
                Assert.Equal("nothing", missing.Key);
                Assert.Null(missing.Value);
            }
            finally
            {
                // Unset before the folder is deleted, so later code in the process does not keep
                // using the removed folder.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                if (Directory.Exists(home))
                    Directory.Delete(home, true);
            }
        }

        [Fact]
        public void Page_callbacks_carry_code_data_and_message()
        {
            var callback = new Callback();
            // Each helper makes one call with a JSON string. Success carries code 0 with the data
            // and message; failure carries the given SendCode with the message.
            callback.NotifySuccess(new { id = "f1" }, "打开成功");
            callback.NotifyFail(msg: "所选文件太大", code: SendCode.FileTooBig);

            Assert.Equal(0, (int)callback.Calls[0]["code"]);
            Assert.Equal("f1", (string)callback.Calls[0]["data"]["id"]);
            Assert.Equal("打开成功", (string)callback.Calls[0]["msg"]);
            Assert.Equal((int)SendCode.FileTooBig, (int)callback.Calls[1]["code"]);
            Assert.Equal("所选文件太大", (string)callback.Calls[1]["msg"]);
        }

        [Fact]
        public void Token_goes_only_to_the_page_and_service_origins()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<ConfigService>().As<IConfigService>().SingleInstance();
            builder.RegisterInstance(new LoginInfo { Param = new LoginResultParam { Token = "tk9" } });
            builder.RegisterType<ServiceClientToken>().As<AbstractServiceBase>().SingleInstance();
            builder.RegisterType<CourseDesignResourceRequestHandler>().As<IResourceRequestHandler>();
            builder.RegisterType<CourseDesignRequestHandler>().As<IRequestHandler>();
            var container = builder.Build();
            // Set before anything is resolved, so code that looks services up through the static
            // locator sees this container.
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container));
            // ConfigService is registered as one instance, and the test relies on the handler
            // reading this same config object with the two URLs set here.
            var config = container.Resolve<IConfigService>().GetConfig();
            config.H5Url = "http://h5.school.test:8080";
            config.ServiceUrl = "https://api.school.test/v1";

            var disable = false;
            var handler = container.Resolve<IRequestHandler>().GetResourceRequestHandler(null, null, null, null, true, false, null, ref disable);
            string Authorization(string url)
            {
                var request = new Request { Url = url };
                handler.OnBeforeResourceLoad(null, null, null, request, null);
                return request.Headers["Authorization"];
            }

            // Matching goes by origin (scheme, host and port), not by URL prefix. The service
            // URL's /v1 path does not keep /file/config from getting the token, while the H5 host
            // without :8080 (so port 80) and an unrelated host get no header.
            Assert.Equal("tk9", Authorization("http://h5.school.test:8080/#/course"));
            Assert.Equal("tk9", Authorization("https://api.school.test/file/config"));
            Assert.Null(Authorization("http://h5.school.test/other"));
            Assert.Null(Authorization("https://cdn.elsewhere.test/lib.js"));
        }
    }
}
