/*
 * Runs requests through one HttpConfiguration built by Global.Configure, served in memory by an
 * HttpServer. Get reproduces what the host does around a request: it sets HttpContext.Current,
 * sends the request, checks the status and parses the JSON body, then ends the per-request scope.
 * Together, the tests cover controller creation by Windsor, release by the dependency scope, and
 * the status codes and fields produced by the exception filter and the exception handler.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Castle.MicroKernel.Registration;
using Example;
using JalviNo.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    public class WebTests
    {
        private static readonly HttpConfiguration Configuration = CreateConfiguration();
        /// <summary>
        /// HttpServer handles requests in memory, so no network or IIS is involved.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpServer(Configuration));

        private static HttpConfiguration CreateConfiguration()
        {
            var config = new HttpConfiguration();
            Global.Configure(config);
            return config;
        }

        // As the host does: HttpContext.Current is set during the request, and the per-request
        // module's EndRequest runs at its end.
        private static JObject Get(string path, HttpStatusCode status)
        {
            // The context carries the same URL as the request, so per-request components can
            // resolve during it.
            var context = new HttpContext(new HttpRequest("", "http://localhost/" + path, ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current = context;
            try
            {
                var response = Client.GetAsync("http://localhost/" + path).Result;
                Assert.Equal(status, response.StatusCode);
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
            finally
            {
                // This ends the request's scope, as the module's EndRequest handler would at the
                // end of a real request.
                WebRequestScopeAccessor.EndRequest(context);
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void WindsorCreatesTheControllerWithItsService()
        {
            Assert.Equal("Hello, Ann!", (string)Get("api/greeting/greet?name=Ann", HttpStatusCode.OK)["message"]);
        }

        [Fact]
        public void DependencyScopeReleasesTheTransientComponentsItResolved()
        {
            // Greeter is registered as a named transient, so the scope below resolves a fresh,
            // tracked instance.
            ObjectContainerManager.GetCurrentObjectContainer().Regist<ObjectContainerTests.Greeter>("scopeGreeter");
            ObjectContainerTests.Greeter greeter;
            using (var scope = Configuration.DependencyResolver.BeginScope())
            {
                greeter = (ObjectContainerTests.Greeter)scope.GetService(typeof(ObjectContainerTests.Greeter));
            }
            // Disposing the scope must release what it resolved, which makes Greeter dispose.
            Assert.True(greeter.Disposed);
        }

        [Fact]
        public void ExceptionFilterAnswersMicroAndCustomExceptions()
        {
            // A MicroException passed through the filter gives 500 with its text in "message".
            var micro = Get("api/account/register?name=&email=a@b&age=3", HttpStatusCode.InternalServerError);
            Assert.Equal("name is empty", (string)micro["message"]);
            // A CustomException with CustomMessage set gives 200 with code false.
            var withMessage = Get("api/account/register?name=Ann&email=a@b&age=0", HttpStatusCode.OK);
            Assert.False((bool)withMessage["code"]);
            Assert.Equal("age must be positive", (string)withMessage["message"]);
            // A CustomException built with the string constructor gives 501.
            Get("api/account/register?name=Ann&email=ab&age=3", HttpStatusCode.NotImplemented);
        }

        [Fact]
        public void ExceptionHandlerAnswersAnUnfilteredMicroException()
        {
            // GreetingController has no filter, so the handler answers with 400 and puts the text
            // in "throwException".
            Assert.Equal("name is empty", (string)Get("api/greeting/greet?name=", HttpStatusCode.BadRequest)["throwException"]);
        }
    }
}
