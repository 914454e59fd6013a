namespace JalviNo.Kernel
{
    public static class GlobalEnvironment
    {
        /// <summary>
        /// When set, RabbitMqInvokerInterceptor logs each request and reply.
        /// </summary>
        public static bool Debug { get; set; }
    }
}
