/*
 * Renames the base web-service calls: Get forwards to GetWebService and PostJson to
 * PostJsonWebService. T must be a response type with a parameterless constructor.
 */
using System.Collections;
using System.Threading.Tasks;
using CourseDesign.Model.JsonBase;

namespace Common.ServiceWeb
{
    /// <summary>
    /// 017的ServiceWeb.AbstractServiceBase，以调用方使用的方法名
    /// </summary>
    public abstract class AbstractServiceBase : global::ServiceWeb.AbstractServiceBase
    {
        public Task<T> Get<T>(string method, Hashtable tableParam = null) where T : Json_ResponseBase, new()
        {
            return GetWebService<T>(method, tableParam);
        }

        public Task<T> PostJson<T>(string method, string jsonStr) where T : Json_ResponseBase, new()
        {
            // jsonStr is passed on as already-serialized text.
            return PostJsonWebService<T>(method, jsonStr);
        }
    }
}
