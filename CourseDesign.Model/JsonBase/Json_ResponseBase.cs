namespace CourseDesign.Model.JsonBase
{
    /// <summary>
    /// 接口返回状态
    /// </summary>
    public enum ResponseStatus
    {
        Success = 0,
        Fail = 1,
        /// <summary>
        /// 客户端内部错误（网络异常等）
        /// </summary>
        InnerError = -1
    }

    /// <summary>
    /// 接口返回 {status, message}
    /// </summary>
    public class Json_ResponseBase
    {
        public ResponseStatus Status { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// 接口返回 {status, message, result}
    /// </summary>
    public class Json_ResponseResultBase<T> : Json_ResponseBase
    {
        public T Result { get; set; }
    }

    /// <summary>
    /// 接口返回 {status, message, result:"..."}
    /// </summary>
    public class Json_ResponseResultString : Json_ResponseResultBase<string>
    {
    }
}
