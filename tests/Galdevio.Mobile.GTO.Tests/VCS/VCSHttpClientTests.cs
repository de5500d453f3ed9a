/*
 * Drives the app's web-service client against a one-shot loopback HttpListener and checks both
 * what goes over the wire and what comes back. Call starts a listener on a free port and hands its
 * root address to the test's request factory. A background task records the single incoming
 * request into a Seen, waits, and replies with the given text. The client's parsed XML or its
 * HttpRequestException comes back in an XmlResult alongside that record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.Locale;
using Xunit;
using static Galdevio.Mobile.DataAccess.VCS.VCSBaseUri;

namespace Galdevio.Mobile.GTO.Tests.VCS
{
    // The web-service client as the app calls it, against a loopback HttpListener standing in for VCSHost.
    public class VCSHttpClientTests
    {
        /// <summary>
        /// Filled in by the listener task from the one request it serves, then read by the test
        /// after the client call returns.
        /// </summary>
        sealed class Seen { public string Method, Url, User, Password, Accept, ContentType, Body; }

        static async Task<(XmlResult, Seen)> Call(Func<string, VCSClientParameters> request, string reply, int delayMs = 0)
        {
            // Binding to port 0 makes the OS pick a free port; the probe is stopped so
            // HttpListener can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var root = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            var seen = new Seen();
            var server = Task.Run(async () =>
            {
                // Serves exactly one request, so each Call covers a single client invocation.
                var ctx = await listener.GetContextAsync();
                var r = ctx.Request;
                seen.Method = r.HttpMethod; seen.Url = r.Url.PathAndQuery; seen.User = r.Headers["username"];
                seen.Password = r.Headers["password"]; seen.Accept = r.Headers["Accept"]; seen.ContentType = r.ContentType;
                // The whole body is read before the delay, so Seen.Body is set even when the
                // client later gives up waiting.
                seen.Body = new StreamReader(r.InputStream).ReadToEnd();
                // A non-zero delay holds back the reply, which is how the late-reply case is
                // produced.
                await Task.Delay(delayMs);
                var bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                // A failed write is swallowed so the task does not fault when the client has
                // already dropped the connection.
                try { await ctx.Response.OutputStream.WriteAsync(bytes); ctx.Response.Close(); } catch (Exception) { }
            });
            // Only HttpRequestException is turned into a result; any other exception fails the
            // test.
            try { return (new XmlResult(await VCSHttpClient.Instance.InvokeVCS(request(root))), seen); }
            catch (HttpRequestException ex) { return (new XmlResult(ex), seen); }
        }

        /// <summary>
        /// A reply with Success validity and one row whose Ping attribute is Alive, which the GET
        /// test reads back.
        /// </summary>
        const string Alive = "<!DOCTYPE html><Response><Validity>Success</Validity><XmlData ParameterName=\"PingResponse\"><Row Ping=\"Alive\"/></XmlData></Response>";

        [Fact]
        public void BaseUri_PutsTheMethodNameUnderTheRequestTypesSegment()
        {
            // The trailing space and slash are trimmed from the root, and the trailing slash from
            // the method name; StoredProcedure maps to the EntityView segment.
            Assert.Equal("http://h/VCSHost/VCSHost.svc/EntityView/GTOPing",
                new VCSBaseUri("http://h/VCSHost/VCSHost.svc/ ", VCSHttpVerbType.GET, VCSRequestType.StoredProcedure, "GTOPing/").BaseUri);
            Assert.Equal("http://h/EntitySubmit/GTOJob_V2", new VCSBaseUri("http://h", VCSHttpVerbType.Post, VCSRequestType.EntitySubmit, "GTOJob_V2").BaseUri);
            // Query values are percent-encoded and a null value becomes empty, so "b c&d" is sent
            // as b%20c%26d and E as "E=".
            var p = new VCSClientParameters(new VCSBaseUri("http://h", VCSHttpVerbType.GET, VCSRequestType.None, "X"),
                new Dictionary<string, string> { { "A", "b c&d" }, { "E", null } }, new VCSClientCredentials("u", "p"), 5);
            Assert.Equal("http://h/EntityView/X?A=b%20c%26d&E=", p.FullUrl);
        }

        [Fact]
        public async Task Get_SendsCredentialsHeadersAndQueryAndReadsTheXmlReply()
        {
            var (result, seen) = await Call(root => new VCSClientParameters(
                vcsUri: new VCSBaseUri(RootAddress: root, VSCHttpVerb: VCSHttpVerbType.GET, vcsRequestType: VCSRequestType.StoredProcedure, vcsMethodName: "GTOPing"),
                parameters: new Dictionary<string, string> { { "Locale", "1" } },
                vcsClientCredentials: new VCSClientCredentials(UserName: "eng", Password: "secret"), TimeoutMilliseconds: 5), Alive);
            // Credentials travel as separate username and password headers, and a GET sends an
            // empty body.
            Assert.Equal(("GET", "/EntityView/GTOPing?Locale=1", "eng", "secret", ""), (seen.Method, seen.Url, seen.User, seen.Password, seen.Body));
            Assert.Equal("Alive", result.Xml.Root.Element("XmlData").Element("Row").Attribute("Ping").Value);
        }

        [Fact]
        public async Task Post_SendsTheParametersAsFormBodyAndJsonBodyAsIs_AndAsksForGzip()
        {
            var (_, form) = await Call(root => new VCSClientParameters(new VCSBaseUri(root, VCSHttpVerbType.POST, VCSRequestType.LSP, "GTOJobEquipmentLink"),
                new Dictionary<string, string> { { "IsDeleted", "0" } }, new VCSClientCredentials("u", "p"), 5, ignoreSuccessFail: false), Alive);
            // A form POST carries the parameters both in the query string and as the urlencoded
            // body.
            Assert.Equal(("POST", "/EntityView/GTOJobEquipmentLink?IsDeleted=0", "IsDeleted=0"), (form.Method, form.Url, form.Body));
            Assert.StartsWith("application/x-www-form-urlencoded", form.ContentType);

            // With an explicit body and content type, that body is sent unchanged, and the
            // trailing true argument makes Accept application/gzip.
            var (_, json) = await Call(root => new VCSClientParameters(new VCSBaseUri(root, VCSHttpVerbType.Post, VCSRequestType.None, "SaveProjectImageData"),
                new Dictionary<string, string>(), "{\"a\":1}", "application/json", new VCSClientCredentials("u", "p"), 5, true), Alive);
            Assert.Equal(("/EntityView/SaveProjectImageData", "{\"a\":1}", "application/gzip"), (json.Url, json.Body, json.Accept));
            Assert.StartsWith("application/json", json.ContentType);
        }

        [Fact]
        public async Task ReplyThatIsNotXml_OrLateReply_Throws()
        {
            Func<string, VCSClientParameters> get = root => new VCSClientParameters(new VCSBaseUri(root, VCSHttpVerbType.GET, VCSRequestType.Quote, "FetchOrderImages"), new VCSClientCredentials("u", "p"), 1);
            var (notXml, _) = await Call(get, "Service unavailable");
            // A reply that is not XML surfaces as an HttpRequestException whose inner message
            // quotes the reply text.
            Assert.Contains("Service unavailable", notXml.Error.InnerException.Message);
            var (late, _) = await Call(get, Alive, delayMs: 2500);
            // With a timeout of 1 and a reply held back 2500 ms, the inner message begins with
            // "Timeout '1'".
            Assert.StartsWith("Timeout '1'", late.Error.InnerException.Message);
        }

        [Fact]
        public void Strings_AreEnglish()
        {
            Assert.Equal("OK", AppResources.App_Alert_OK);
            Assert.Contains("{0}", AppResources.Pages_SomethingIsInvalid);
        }
    }

    /// <summary>
    /// Exactly one of the two fields is set, depending on which constructor was used.
    /// </summary>
    sealed class XmlResult
    {
        public System.Xml.Linq.XDocument Xml; public HttpRequestException Error;
        public XmlResult(System.Xml.Linq.XDocument xml) => Xml = xml;
        public XmlResult(HttpRequestException error) => Error = error;
    }
}
