namespace SelreDex.Crypto.Http
{
    /// <summary>
    /// 表示  http 1.1 响应报文出错。
    /// </summary>
    public partial class HttpResponseException
    {
        /// <summary>
        /// 表示错误的响应报文或者 响应 code 字段不为 SUCCESS。
        /// </summary>
        public string Code { get; }
        /// <summary>
        /// 表示错误的响应报文。
        /// </summary>
        public System.Net.HttpStatusCode? HttpStatusCode { get; }

        /// <summary>
        /// 初始化新实例
        /// </summary>
        /// <param name="message">错误信息</param>
        public HttpResponseException(string message) : base(message)
        {
        }

        /// <summary>
        /// 初始化新实例
        /// </summary>
        /// <param name="code">错误代码</param>
        /// <param name="message">错误信息</param>
        /// <exception cref="ArgumentNullException"><paramref name="code"/> 不允许是 <see langword="null"/>.</exception>
        public HttpResponseException(string code, string message) : base(message)
        {
            // With this constructor, HttpStatusCode stays null; only Code is set.
            Code = code ?? throw new ArgumentNullException(nameof(code));
        }

        /// <summary>
        /// 初始化新实例
        /// </summary>
        /// <param name="statusCode">HTTP 状态码</param>
        /// <param name="message">错误信息</param>
        public HttpResponseException(System.Net.HttpStatusCode statusCode, string message) : this(message)
        {
            // Chaining to the message-only constructor leaves Code null, so a non-null
            // HttpStatusCode marks a transport-level failure rather than an error code from the
            // reply body.
            HttpStatusCode = statusCode;
            StatusCode = statusCode;
        }
    }
}
