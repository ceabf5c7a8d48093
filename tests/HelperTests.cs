/*
 * Pins the behaviour of three helpers. The HTTP helper's GET and POST are sent to a local
 * HttpListener that echoes back what it receives. The response parser is checked across success,
 * error and auth-failure statuses, and the USB tree flattener is run on a parsed system-profiler
 * document. These tests need no storage fixture, only Storage.FreePort for a listener port.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalriNia.Helpers;
using DalriNia.Models;
using Newtonsoft.Json;
using Xunit;

namespace DalriNia.Tests
{
    public class HelperTests
    {
        readonly HttpRequestsHelpers helpers = new HttpRequestsHelpers();

        /// <summary>
        /// The listener echoes "method content-type body". A GET with no content and no header
        /// therefore comes back as "GET" followed by two spaces around empty fields.
        /// </summary>
        [Fact]
        public async Task GetAndPostReachTheServer()
        {
            string url = $"http://127.0.0.1:{Storage.FreePort()}/api/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Serves exactly two requests, one per helper call. If a call were missing,
                // GetContext would stay blocked and awaiting served would never finish.
                var served = Task.Run(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var writer = new StreamWriter(context.Response.OutputStream);
                        writer.Write($"{context.Request.HttpMethod} {context.Request.ContentType} {body}");
                        // Closing the writer closes the response stream, which ends the response
                        // the client is waiting on.
                        writer.Close();
                    }
                });

                var get = await helpers.GetRequest(url);
                Assert.Equal("GET  ", await get.Content.ReadAsStringAsync());
                var post = await helpers.PostRequest(url, "{\"code\":1}");
                // The expected text requires PostRequest to send the content type as exactly
                // application/json, with no charset suffix.
                Assert.Equal("POST application/json {\"code\":1}", await post.Content.ReadAsStringAsync());
                // Brings any exception from the echo loop into the test before the listener is
                // disposed.
                await served;
            }
        }

        /// <summary>
        /// Pins the parser's contract: 200 deserializes the body into T, and 400 gives statusCode
        /// 400 with the raw body as error. 401 gives null, as does a 200 whose body carries error
        /// AuthInvalid, even when T is a list.
        /// </summary>
        [Fact]
        public async Task ParseHttpResponseFollowsTheStatus()
        {
            var ok = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("[{\"fwName\":\"a/b_1.hex\",\"fwVersion\":\"1\"}]") };
            Assert.Equal("a/b_1.hex", (await helpers.ParseHttpResponse<List<FotaInfoModel>>(ok))[0].FwName);

            var badRequest = new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("WRONGCODE") };
            var error = await helpers.ParseHttpResponse<BaseApiResponseModel>(badRequest);
            Assert.Equal(400, error.statusCode);
            Assert.Equal("WRONGCODE", error.error);

            var unauthorized = new HttpResponseMessage(HttpStatusCode.Unauthorized) { Content = new StringContent("{}") };
            Assert.Null(await helpers.ParseHttpResponse<BaseApiResponseModel>(unauthorized));

            var authInvalid = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"error\":\"AuthInvalid\"}") };
            Assert.Null(await helpers.ParseHttpResponse<List<FotaInfoModel>>(authInvalid));
        }

        /// <summary>
        /// Flattening is depth-first and pre-order: Hub comes before its child SA1 Bootloader,
        /// which comes before the sibling Keyboard. The bus itself is absent because only its Items
        /// are passed in.
        /// </summary>
        [Fact]
        public void FlatTheTreePutsEachParentBeforeItsChildren()
        {
            string json = @"{""SPUSBDataType"":[{""_name"":""USB 3.1 Bus"",""_items"":[
                {""_name"":""Hub"",""location_id"":""0x14100000 / 1"",""_items"":[
                    {""_name"":""SA1 Bootloader"",""product_id"":""0x004e"",""vendor_id"":""0x2a03"",""location_id"":""0x14110000 / 2""}]},
                {""_name"":""Keyboard"",""location_id"":""0x14200000 / 3""}]}]}";
            var profile = JsonConvert.DeserializeObject<MacOsSystemProfiler>(json);

            var flat = new WalkTheTreeHelper().FlatTheTree(profile.SpusbDataType[0].Items);

            Assert.Equal(new[] { "Hub", "SA1 Bootloader", "Keyboard" }, flat.Select(item => item.Name));
            Assert.Equal("0x004e", flat[1].ProductId);
            // Returned items carry no children, yet Hub in the parsed tree still holds its one
            // child, so the source tree is left unchanged. A null input gives an empty result.
            Assert.All(flat, item => Assert.Null(item.Items));
            Assert.Single(profile.SpusbDataType[0].Items[0].Items);
            Assert.Empty(new WalkTheTreeHelper().FlatTheTree(null));
        }
    }
}
