/*
 * Business-level error whose CustomMessage can carry any object; WebApiExceptionFilter writes that
 * object into the response and picks the status code from it.
 */
using System;

namespace JalviNo.Common
{
    //一般性业务错误异常
    public class CustomException : Exception
    {
        public CustomException() : base("一般性错误")
        {
        }

        /// <summary>
        ///     自定义返回消息
        /// </summary>
        public Object CustomMessage
        {
            get;
            set;
        }

        public CustomException(String message) : base(message)
        {
        }
    }
}
