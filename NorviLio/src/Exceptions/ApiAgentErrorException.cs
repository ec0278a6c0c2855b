/*
 * Exception carrying an ApiAgentError and an optional payload, both fixed by the constructor.
 * ApiClassify, IsRetryAPI and Status stay publicly settable after construction, for whoever throws
 * or catches it.
 */
using NorviLio.Model;
using System;

namespace NorviLio.Exceptions
{
    /// <summary>
    /// 需要处理API错误时，抛出该异常
    /// 例如：重试API，如果超过指定次数，也会抛出该异常
    /// </summary>
    public class ApiAgentErrorException : Exception
    {
        public ApiAgentError ApiAgentError { get; private set; }
        public object ErrorData { get; private set; }
        public string ApiClassify { get; set; }
        public bool IsRetryAPI { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="apiAgentError"></param>
        /// <param name="errorData"></param>
        public ApiAgentErrorException(ApiAgentError apiAgentError, object errorData=null)
        {
            ApiAgentError = apiAgentError;
            ErrorData = errorData;
        }
    }
}
