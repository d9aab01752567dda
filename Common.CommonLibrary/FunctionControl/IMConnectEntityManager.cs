/*
 * Tracks the entities that need IM: the first add raises LoginIM and is rejected if it returns
 * false, and removing the last one raises LogoutIM.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.CommonLibrary.FunctionControl
{
    /// <summary>
    /// 需要IM连接的功能实体：第一个加入时登录IM（LoginIM），最后一个移除后退出IM（LogoutIM）。
    /// 没有程序接管IM登录（无LoginIM）时直接加入
    /// </summary>
    public class IMConnectEntityManager
    {
        private readonly List<IFunctionEntity> _entities = new List<IFunctionEntity>();

        public event Func<Task<bool>> LoginIM;

        public event Func<Task<bool>> LogoutIM;

        public async Task<bool> AddEntity(IFunctionEntity entity)
        {
            // With several LoginIM handlers attached, invoking the event returns only the last
            // handler's result.
            if (_entities.Count == 0 && LoginIM != null && !await LoginIM())
            {
                return false;
            }
            _entities.Add(entity);
            return true;
        }

        public async Task RemoveEntity(IFunctionEntity entity)
        {
            // Removing an entity it does not hold changes nothing and never triggers logout.
            if (_entities.Remove(entity) && _entities.Count == 0 && LogoutIM != null)
            {
                await LogoutIM();
            }
        }
    }
}
