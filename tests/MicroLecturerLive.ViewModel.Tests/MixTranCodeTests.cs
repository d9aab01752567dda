using System.Threading.Tasks;
using MicroLecturerLive.Services;
using Xunit;

namespace MicroLecturerLive.ViewModel.Tests
{
    /// <summary>
    /// A viewer's session lock stops the cloud mix (LiveViewModel.SessionLockMonitor → StopMixTranCode), but only the
    /// presenter sets the mix's room: with none there is nothing to stop and nothing is posted.
    /// </summary>
    public class MixTranCodeTests
    {
        [Fact]
        public async Task Stopping_the_mix_without_a_room_posts_nothing()
        {
            Assert.False(await new MixTranCodeBuilder(null).StopMixTranCode());
        }
    }
}
