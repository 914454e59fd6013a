/*
 * Error type that WebApiExceptionFilter turns into a 500 response and GlobalApiExceptionHandler
 * into a 400.
 */
using System;

namespace JalviNo.Common
{
    public class MicroException : Exception
    {
        public String SystemMessage { get; set; }

        public int Code { get; set; }

        public MicroException(string message) : base(message)
        {
        }
    }
}
