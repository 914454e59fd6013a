/*
 * Web API exception filter that turns a MicroException or CustomException into a JSON error body
 * with code false and a status text, choosing the HTTP status by exception type and content. For
 * any other exception the response is left unset here, and a context without an exception goes to
 * the base filter. JsonSerialize writes the anonymous error objects compactly, with dates as
 * yyyy-MM-dd HH:mm:ss unless converters are passed.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalviNo.Common
{
    public class WebApiExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Exception != null)
            {
                if (actionExecutedContext.Exception is MicroException)
                {
                    var me = actionExecutedContext.Exception as MicroException;
                    var response = new HttpResponseMessage();
                    dynamic errObj = null;
                    // The inner exception's message is added as systemMessage only when an inner
                    // exception exists; the status is 500 either way.
                    if (me.InnerException != null)
                    {
                        errObj = new
                        {
                            code = false,
                            status = "系统错误",
                            message = me.Message,
                            systemMessage = me.InnerException.Message
                        };
                    }
                    else
                    {
                        errObj = new
                        {
                            code = false,
                            status = "系统错误",
                            message = me.Message
                        };
                    }

                    // StringContent given only an encoding labels the body text/plain, not
                    // application/json.
                    dynamic result = JsonSerialize(errObj);
                    response.Content = new StringContent(result, Encoding.UTF8);
                    actionExecutedContext.Response = response;
                    actionExecutedContext.Response.StatusCode = HttpStatusCode.InternalServerError;
                }
                else if (actionExecutedContext.Exception is CustomException)
                {
                    // The status depends on CustomMessage. When it is set, the response is 200
                    // with that object as the message, for example a wrapped exception from the
                    // RabbitMQ interceptor serialized whole. When it is unset, the response is 501
                    // with a fixed message.
                    var result_HttpStatus = HttpStatusCode.OK;

                    var e = actionExecutedContext.Exception as CustomException;
                    var response = new HttpResponseMessage();

                    dynamic errObj = null;
                    if (e.CustomMessage != null)
                    {
                        // message carries the object itself, so a non-string CustomMessage is
                        // serialized with all its public properties.
                        errObj = new
                        {
                            code = false,
                            status = "一般性错误",
                            message = e.CustomMessage
                        };
                    }
                    else
                    {
                        result_HttpStatus = HttpStatusCode.NotImplemented;
                        errObj = new
                        {
                            code = false,
                            status = "一般性错误",
                            message = "业务请求无效,出现异常错误"
                        };
                    }

                    dynamic result = JsonSerialize(errObj);

                    response.Content = new StringContent(result, Encoding.UTF8);
                    actionExecutedContext.Response = response;
                    actionExecutedContext.Response.StatusCode = result_HttpStatus;
                }
            }
            else
            {
                base.OnException(actionExecutedContext);
            }
        }

        /// <summary>
        /// formatjson switches to indented output; OnException passes neither it nor converters, so
        /// it always gets the defaults.
        /// </summary>
        private string JsonSerialize(object anonymousArgs, bool formatjson = false, params JsonConverter[] converters)
        {
            var result = new StringBuilder();
            using (var output = new System.IO.StringWriter(result))
            {
                var serializer = new JsonSerializer();
                // Caller converters replace the default date converter instead of being added to
                // it.
                if (converters != null && converters.Length > 0)
                {
                    converters.ToList().ForEach(c => serializer.Converters.Add(c));
                }
                else
                {
                    serializer.Converters.Add(new IsoDateTimeConverter() {DateTimeFormat = "yyyy-MM-dd HH:mm:ss"});
                }
                JsonWriter jw = new JsonTextWriter(output);
                if (formatjson)
                {
                    jw.Formatting = Formatting.Indented;
                }
                serializer.Serialize(jw, anonymousArgs);
            }
            return result.ToString();
        }
    }
}
