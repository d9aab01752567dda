using System.Collections.Generic;
using CourseDesign.Model.JsonBase;

namespace Common.Model.JsonBase
{
    /// <summary>
    /// 接口返回 {status, message}（与CourseDesign.Model的Json_ResponseBase同一个）
    /// </summary>
    public class JsonResponseBase : Json_ResponseBase
    {
    }

    /// <summary>
    /// 接口返回 {status, message, result}
    /// </summary>
    public class JsonResponseResultBase<T> : JsonResponseBase
    {
        public T Result { get; set; }
    }

    /// <summary>
    /// 分页结果
    /// </summary>
    public class PageInfo<T>
    {
        public List<T> Content { get; set; }

        public long TotalElements { get; set; }

        public long TotalPages { get; set; }
    }
}
