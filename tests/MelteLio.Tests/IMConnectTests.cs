/*
 * Drives FunctionEntityManager with an IMConnectEntityManager whose LoginIM and LogoutIM events
 * are counting lambdas, and traces when IM is logged in and out as IM entities come and go. Login
 * happens when an IM entity is added while none is held, and logout when the last one leaves,
 * whether it is removed directly or through CloseAll.
 */
using System.Threading.Tasks;
using Common.CommonLibrary.FunctionControl;
using Xunit;

namespace MelteLio.Tests
{
    /// <summary>
    /// A function that needs IM (as ClassAnswerPanelModel adds itself) logs IM in through the handler IMFunctionManger sets,
    /// is refused when that login fails, and the last one closed logs IM out.
    /// </summary>
    public class IMConnectTests
    {
        private class Entity : IFunctionEntity
        {
            /// <summary>
            /// Left null in the first test, where CloseEntity is never called; set in the second,
            /// so closing goes through the manager.
            /// </summary>
            public FunctionEntityManager Manager;

            // as WindowFunctionEntity: the closed window removes itself
            public void CloseEntity() => Manager?.RemoveEntity(this);
        }

        [Fact]
        public async Task First_IM_function_logs_in_last_one_closed_logs_out_and_a_failed_login_refuses_it()
        {
            var im = new IMConnectEntityManager();
            var manager = new FunctionEntityManager(im);
            bool loginOk = false;
            int logins = 0, logouts = 0;
            im.LoginIM += () => { logins++; return Task.FromResult(loginOk); };
            im.LogoutIM += () => { logouts++; return Task.FromResult(true); };

            // The first login attempt fails, so the entity is refused; that attempt still counts
            // as login 1.
            Assert.False(await manager.AddEntity(new Entity(), true));
            loginOk = true;
            var first = new Entity();
            var second = new Entity();
            Assert.True(await manager.AddEntity(first, true));
            Assert.True(await manager.AddEntity(second, true));
            // Two logins in all: the failed one and the first successful add, because the second
            // add found IM already logged in.
            Assert.Equal(2, logins);
            await manager.RemoveEntity(first);
            // Logout waits until no IM entity is left.
            Assert.Equal(0, logouts);
            await manager.RemoveEntity(second);
            Assert.Equal(1, logouts);
        }

        [Fact]
        public async Task Closing_the_whiteboard_closes_every_open_function_and_logs_IM_out()
        {
            var im = new IMConnectEntityManager();
            var manager = new FunctionEntityManager(im);
            int logouts = 0;
            im.LoginIM += () => Task.FromResult(true);
            im.LogoutIM += () => { logouts++; return Task.FromResult(true); };
            await manager.AddEntity(new Entity { Manager = manager }, true);
            await manager.AddEntity(new Entity { Manager = manager }, true);

            // Each entity closes itself through the manager, and removing the last one logs out
            // exactly once.
            manager.CloseAll();

            Assert.Equal(1, logouts);
        }
    }
}
