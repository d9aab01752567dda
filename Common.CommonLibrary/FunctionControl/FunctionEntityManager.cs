/*
 * Keeps the open feature entities so that they can all be closed together. An entity that needs IM
 * is first passed to an IMConnectEntityManager, so login happens before the entity is recorded and
 * a failed login keeps it out. WindowFunctionEntity wraps a window: SetWindow adds it without IM
 * and removes it on Closed, and CloseEntity runs an optional callback and then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Common.CommonLibrary.FunctionControl
{
    /// <summary>
    /// 功能实体（功能窗口等），可被程序关闭
    /// </summary>
    public interface IFunctionEntity
    {
        void CloseEntity();
    }

    /// <summary>
    /// 打开中的功能实体（程序退出登录时一起关闭）
    /// </summary>
    public class FunctionEntityManager
    {
        private readonly List<IFunctionEntity> _entities = new List<IFunctionEntity>();
        private readonly IMConnectEntityManager _imManager;

        /// <summary>
        /// Uses a fresh IMConnectEntityManager, which logs in only if a LoginIM handler is attached
        /// to it.
        /// </summary>
        public FunctionEntityManager() : this(new IMConnectEntityManager())
        {
        }

        public FunctionEntityManager(IMConnectEntityManager imManager)
        {
            _imManager = imManager;
        }

        /// <summary>
        /// 加入功能实体；isNeedIM：该功能需要IM连接（由IM连接管理登录，登录失败则不加入），窗口实体不需要
        /// </summary>
        public async Task<bool> AddEntity(IFunctionEntity entity, bool isNeedIM = true)
        {
            // Null or duplicate entities give false without touching IM.
            if (entity == null || _entities.Contains(entity)) return false;
            // Login is awaited before the add, so a failed login leaves both lists unchanged.
            if (isNeedIM && !await _imManager.AddEntity(entity)) return false;
            _entities.Add(entity);
            return true;
        }

        public Task RemoveEntity(IFunctionEntity entity)
        {
            _entities.Remove(entity);
            // Also called for entities added without IM; that manager ignores entities it does not
            // hold.
            return _imManager.RemoveEntity(entity);
        }

        /// <summary>
        /// 关闭全部功能实体（退出登录、关闭程序时）
        /// </summary>
        public void CloseAll()
        {
            // Loops over a copy, because closing a window entity raises Closed, whose handler
            // removes the entity from _entities during the loop.
            foreach (var entity in _entities.ToArray())
            {
                entity.CloseEntity();
            }
        }
    }

    /// <summary>
    /// 把窗口作为功能实体：打开时加入，关闭后移除；被关闭时先调用beginClosing
    /// </summary>
    public class WindowFunctionEntity : IFunctionEntity
    {
        private readonly FunctionEntityManager _manager;
        private Window _window;
        private Action<Window> _beginClosing;

        public WindowFunctionEntity(FunctionEntityManager manager)
        {
            _manager = manager;
        }

        public void SetWindow(Window window, Action<Window> beginClosing = null)
        {
            _window = window;
            _beginClosing = beginClosing;
            // With isNeedIM false there is no await, so the add completes synchronously even
            // though the task is not awaited.
            _manager.AddEntity(this, false);
            // Removal runs on Closed whether CloseEntity or the user closed the window.
            window.Closed += (sender, args) => _manager.RemoveEntity(this);
        }

        public void CloseEntity()
        {
            // beginClosing runs before Close, so it still sees the window open.
            _beginClosing?.Invoke(_window);
            _window?.Close();
        }
    }
}
