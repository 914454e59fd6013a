namespace JalviNo.RabbitMassTransit
{
    public class InvokeArgument
    {
        /// <summary>
        /// The binary-serialized parameter type.
        /// </summary>
        public byte[] ArgumentType { get; set; }
        /// <summary>
        /// The argument's value as JSON.
        /// </summary>
        public string ArgumentData { get; set; }
    }
}
