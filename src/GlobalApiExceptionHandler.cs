/*
 * Global Web API exception handler that gives a MicroException a 400 response whose JSON body
 * holds only the exception message under throwException. Every other exception is left to the base
 * handler, and Handle and ShouldHandle keep the base behaviour.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Results;

namespace JalviNo.Common
{
    //全局异常处理拦截器
    public class GlobalApiExceptionHandler : ExceptionHandler
    {
        public override void Handle(ExceptionHandlerContext context)
        {
            base.Handle(context);
        }

        public override async Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            if (context.Exception is MicroException)
            {
                //构造返回内容
                context.Result = new ResponseMessageResult(context.Request.CreateResponse(HttpStatusCode.BadRequest, new {throwException = context.Exception.Message}));
            }
            // Runs for every exception, after any MicroException result has been set.
            await base.HandleAsync(context, cancellationToken);
        }

        public override bool ShouldHandle(ExceptionHandlerContext context)
        {
            return base.ShouldHandle(context);
        }
    }
}
