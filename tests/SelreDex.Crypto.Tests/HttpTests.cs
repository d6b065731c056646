/*
 * Tests the HTTP layer: DefaultObjectEncryptor walks an object and encrypts only strings reached
 * through Encryption-marked properties, while NonObjectEncryptor leaves objects alone and only
 * passes bytes to its cipher. ApiClient plugs an encryptor and cipher into HttpClientBase. Post
 * data is encrypted before serialization and results are decrypted after deserialization. Handler
 * answers in memory, so the tests check the requested path, the body and error handling without a
 * network.
 */
using System.Net;
using System.Text.Json;
using SelreDex.Crypto.Http;
using Xunit;

namespace SelreDex.Crypto.Tests
{
    public class HttpTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets a fresh SM4 key.
        /// </summary>
        private readonly SM4 _sm4;

        public HttpTests()
        {
            var key = SM4.GenerateSecretKey();
            _sm4 = new SM4(key.Key, key.IV);
        }

        [Fact]
        public void DefaultObjectEncryptorChangesOnlyMarkedStrings()
        {
            var order = new Order
            {
                Name = "name",
                Tags = new List<string> { "tag" },
                Items = new[] { new Item { Value = "item", Label = "label" } },
                Buyer = new Item { Value = "buyer", Label = "label" },
                Note = "note"
            };
            var encryptor = new DefaultObjectEncryptor();

            // EncryptObject mutates the object in place and returns the same instance.
            Assert.Same(order, encryptor.EncryptObject(_sm4, order, "utf-8"));
            // A marked string is replaced by the Base64 text of its SM4 cipher of the UTF-8 bytes.
            Assert.Equal("name", _sm4.Decrypt(order.Name.FromBase64()).ToUTF8String());
            // Marking a list, array or nested object encrypts the marked strings inside it: list
            // items, Item.Value in the array, and Buyer.Value.
            Assert.NotEqual("tag", order.Tags[0]);
            Assert.NotEqual("item", order.Items[0].Value);
            Assert.NotEqual("buyer", order.Buyer.Value);
            // Unmarked properties stay as they are, and so does Fixed, which is marked but has
            // only a getter.
            Assert.Equal(("note", "label", "label", "fixed"), (order.Note, order.Items[0].Label, order.Buyer.Label, order.Fixed));

            encryptor.DecryptObject(_sm4, order, "utf-8");
            Assert.Equal(("name", "tag", "item", "buyer"), (order.Name, order.Tags[0], order.Items[0].Value, order.Buyer.Value));
            Assert.Equal(("note", "label", "fixed"), (order.Note, order.Items[0].Label, order.Fixed));
        }

        [Fact]
        public void NonObjectEncryptorLeavesObjectsAndPassesBytes()
        {
            var order = new Order { Name = "name", Tags = new List<string> { "tag" } };
            var encryptor = new NonObjectEncryptor(_sm4);

            Assert.Same(order, encryptor.EncryptObject(_sm4, order, "utf-8"));
            Assert.Same(order, encryptor.DecryptObject(_sm4, order, "utf-8"));
            Assert.Equal(("name", "tag"), (order.Name, order.Tags[0]));

            var text = "bytes".FromUTF8String();
            // Byte encryption goes straight to the given cipher, so _sm4 can decrypt it too.
            var cipher = encryptor.Encrypt(text);
            Assert.Equal(text, _sm4.Decrypt(cipher));
            Assert.Equal(text, encryptor.Decrypt(cipher));
        }

        [Fact]
        public async Task HttpClientBaseSendsToJoinedPathAndParsesBody()
        {
            var requests = new List<string>();
            using var client = new ApiClient(new Handler(request =>
            {
                // The body is read synchronously here because the handler delegate returns its
                // response directly.
                var body = request.Content?.ReadAsStringAsync().Result;
                requests.Add($"{request.Method} {request.RequestUri!.PathAndQuery} {body}");
                // POST echoes its body, so the response goes back through decryption; GET returns
                // an Item whose Label is the requested path and query.
                return request.Method == HttpMethod.Post
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body!) }
                    : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(JsonSerializer.Serialize(new Item { Label = request.RequestUri.PathAndQuery })) };
            }), new DefaultObjectEncryptor(), _sm4);

            // With base address /api/ the trailing slash of v3/pay/ is dropped, giving
            // /api/v3/pay.
            var posted = await client.PostAsync<Item>("v3/pay/", new Item { Value = "secret", Label = "label" });
            Assert.Equal(("secret", "label"), (posted!.Value, posted.Label));
            Assert.StartsWith("POST /api/v3/pay {", requests[0]);
            // The plain value must not appear in the sent body, proving encryption happened before
            // serialization.
            Assert.DoesNotContain("secret", requests[0]);

            var got = await client.GetAsync<Item>("v3/pay", 7);
            // GetGetObject appends id from the data, so 7 becomes ?id=7.
            Assert.Equal("/api/v3/pay?id=7", got!.Label);
        }

        [Fact]
        public async Task HttpClientBaseThrowsOnErrorStatus()
        {
            using var client = new ApiClient(new Handler(_ =>
                new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("denied") }), new NonObjectEncryptor(_sm4), _sm4);

            // A non-success status throws HttpResponseException carrying the status and the
            // response body as its message.
            var error = await Assert.ThrowsAsync<HttpResponseException>(() => client.PostAsync<Item>("v3/pay", new Item()));
            Assert.Equal(HttpStatusCode.BadRequest, error.HttpStatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
            Assert.Equal("denied", error.Message);
        }

        private class Order
        {
            [Encryption] public string Name { get; set; } = "";
            [Encryption] public List<string> Tags { get; set; } = new();
            [Encryption] public Item[] Items { get; set; } = Array.Empty<Item>();
            [Encryption] public Item Buyer { get; set; } = new();
            /// <summary>
            /// Getter-only, so the encryptor cannot write it and it keeps "fixed".
            /// </summary>
            [Encryption] public string Fixed { get; } = "fixed";
            public string Note { get; set; } = "";
        }

        public class Item
        {
            [Encryption] public string? Value { get; set; }
            public string? Label { get; set; }
        }

        private class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
        {
            /// <summary>
            /// Answers synchronously with whatever the delegate builds, so no request leaves the
            /// process.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
                Task.FromResult(answer(request));
        }

        private class ApiClient : HttpClientBase
        {
            private readonly IEncryptor _cipher;

            public ApiClient(HttpMessageHandler handler, IObjectEncryptor encryptor, IEncryptor cipher)
                : base(new HttpClient(handler) { BaseAddress = new Uri("http://localhost/api/") })
            {
                // Encryptor is set by the subclass; the base class here gets only the HttpClient.
                Encryptor = encryptor;
                _cipher = cipher;
            }

            protected override string GetGetObject(string path, object data) => $"{path}?id={data}";

            /// <summary>
            /// Encrypts in place before serializing, so the caller's object is left encrypted after
            /// the post.
            /// </summary>
            protected override HttpContent GetPostObject(string path, object data) =>
                new StringContent(JsonSerializer.Serialize(Encryptor.EncryptObject(_cipher, data, "utf-8")));

            /// <summary>
            /// Deserializes first and then decrypts; decrypting the raw JSON text would not reach
            /// the marked fields.
            /// </summary>
            protected override T GetResultObject<T>(string path, string content) =>
                Encryptor.DecryptObject(_cipher, JsonSerializer.Deserialize<T>(content)!, "utf-8");
        }
    }
}
