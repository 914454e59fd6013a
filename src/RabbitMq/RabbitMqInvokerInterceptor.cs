/*
 * Castle interceptor that turns each call on a target-less interface proxy into a RabbitMQ request
 * and maps the reply back onto the call. StandardInterceptor runs PreProceed, PerformProceed and
 * PostProceed in that order. PreProceed builds a RabbitRequest from the route id, the virtual
 * host, the binary-serialized declaring type, the method name and each argument as its serialized
 * parameter type plus JSON. PerformProceed posts the request and turns failures into
 * CustomException, and PostProceed deserializes the JSON result into the return value and the
 * by-ref arguments. The private fields carry one call's data between these steps, and one instance
 * serves every call made through its proxy.
 */
using Castle.DynamicProxy;
using Newtonsoft.Json;
using JalviNo.Kernel;
using JalviNo.RabbitMassTransit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace JalviNo.Common.RabbitMq
{
    public class RabbitMqInvokerInterceptor : StandardInterceptor
    {
        #region Private Field
        private RabbitRequest _postInvokeData;
        private string _resultData;
        private IList<string> _args;
        #endregion

        #region Public Field
        /// <summary>
        /// Called after the route, host, type and method are set but before any arguments are
        /// added, so it can adjust the request, for example its TimeOut, which PerformProceed
        /// reads.
        /// </summary>
        public Action<RabbitRequest> BeforeInvokeAction { get; set; }

        private string _routeId = String.Empty;
        private string _virtualHost = String.Empty;

        #endregion

        #region Public Method

        public RabbitMqInvokerInterceptor(string routeId, string virtualHost)
        {
            _routeId = routeId;
            _virtualHost = virtualHost;
        }

        protected override void PreProceed(IInvocation invocation)
        {
            _postInvokeData = new RabbitRequest(_routeId)
            {
                VirtualHost = _virtualHost,
                TypeData = invocation.Method.DeclaringType.SerializeObjectToBytes(),
                Method = invocation.Method.Name
            };
            if (BeforeInvokeAction != null)
            {
                BeforeInvokeAction(_postInvokeData);
            }
            var parameterInfos = invocation.Method.GetParameters();


            // Only a return type whose direct base type is Stream is rejected here; the loop below
            // applies the same check to each parameter.
            if (invocation.Method.ReturnType.BaseType == typeof(Stream))
            {
                throw new ArgumentException("不支持Stream参数");
            }

            if (invocation.Arguments.Length > 0)
            {
                // parameterInfos[i] and Arguments[i] describe the same parameter; null properties
                // are left out of each argument's JSON.
                for (var i = 0; i <= invocation.Arguments.Length - 1; i++)
                {
                    if (parameterInfos[i].ParameterType.BaseType == typeof(Stream))
                    {
                        throw new ArgumentException("不支持Stream参数");
                    }
                    var argument = new InvokeArgument()
                    {
                        ArgumentType = parameterInfos[i].ParameterType.SerializeObjectToBytes(),
                        ArgumentData = JsonConvert.SerializeObject(invocation.Arguments[i], new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        })
                    };
                    _postInvokeData.Arguments.Add(argument);
                }
            }

            base.PreProceed(invocation);
        }



        /// <summary>
        /// Replaces the base step, so no target method runs. The reply's Data becomes the raw JSON
        /// return value, and its Args become the by-ref values.
        /// </summary>
        protected override void PerformProceed(IInvocation invocation)
        {
            IRabbitResponse<String> result = null;
            try
            {
                if (GlobalEnvironment.Debug)
                {
                    Logger.Info(Utility.JsonSerialize(_postInvokeData));
                }
                result = RabbitMqManager.PostRabbitRequest(_postInvokeData, _postInvokeData.TimeOut);

                if (GlobalEnvironment.Debug)
                {
                    Logger.Info(Utility.JsonSerialize(result));
                }
                if (result == null)
                {
                    throw new CustomException("RabbitMq返回结果失败,无法转换");
                }

                // A missing payload or a reported error ends the call; anything other than
                // CustomException is caught below.
                if (result.Data == null || result.Error != null)
                {
                    throw result.Error;
                }
            }
            catch (CustomException e)
            {
                Logger.Error(e, "");
                throw e;
            }
            catch (Exception e)
            {
                // Wrapped with the original exception as CustomMessage, which
                // WebApiExceptionFilter then writes into a 200 response.
                Logger.Error(e, "");
                //都是系统异常    
                throw new CustomException($"方法 {_postInvokeData.Method} 调用失败") { CustomMessage = e };
            }

            _resultData = result.Data;
            _args = result.Args;
        }

        protected override void PostProceed(IInvocation invocation)
        {
            // An empty reply yields false, 0 or an empty string for those three return types. Any
            // other return type gets no value here, and the fields are not cleared on this path.
            if (_resultData == null || string.IsNullOrEmpty(_resultData))
            {
                if (invocation.Method.ReturnType == typeof(bool))
                {
                    invocation.ReturnValue = false;
                    return;
                }
                if (invocation.Method.ReturnType == typeof(decimal))
                {
                    invocation.ReturnValue = decimal.Zero;
                    return;
                }
                if (invocation.Method.ReturnType == typeof(string))
                {
                    invocation.ReturnValue = "";
                    return;
                }
            }
            else
            {
                // The fields are cleared whether SetReturnValue succeeds or throws, so the next
                // call starts empty.
                try
                {
                    SetReturnValue(invocation);
                    _resultData = null;
                    _args = null;
                }
                catch (Exception e)
                {
                    _resultData = null;
                    _args = null;
                    throw e;
                }
            }
        }
        #endregion
        #region Private Method
        private void SetReturnValue(IInvocation invocation)
        {
            var parameterInfos = invocation.Method.GetParameters();
            if (invocation.Method.ReturnType != typeof(void))
            {
                // The JSON is read as the declared return type; for example, "42" for a method
                // returning int gives 42.
                var returnValue = JsonConvert.DeserializeObject(_resultData, invocation.Method.ReturnType, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                invocation.ReturnValue = returnValue;
            }
            // By-ref arguments are touched only when the reply carried values.
            if (_args == null || _args.Count == 0) return;
            SetArgsValue(invocation, parameterInfos);
        }

        private void SetArgsValue(IInvocation invocation, ParameterInfo[] parameters)
        {
            // byRefIndex counts only by-ref parameters. For (int a, ref string b, out int c),
            // _args[0] fills b and _args[1] fills c.
            var byRefIndex = 0;
            for (var i = 0; i <= parameters.Length - 1; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                {
                    // For a null argument, the element type of the by-ref type is used: out int c
                    // has type Int32& and is read as int. Otherwise the current value's runtime
                    // type is used. _args must hold one entry per by-ref parameter.
                    var type = invocation.Arguments[i] == null ? parameters[i].ParameterType.HasElementType ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType : invocation.Arguments[i].GetType();
                    var value = JsonConvert.DeserializeObject(_args[byRefIndex], type, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    byRefIndex++;
                    invocation.Arguments[i] = value;
                }
            }
        }
        #endregion
    }
}
