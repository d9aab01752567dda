using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using MicroLecturerLive.Models.Enums;
using Xunit;

namespace MicroLecturerLive.ViewModel.Tests
{
    /// <summary>
    /// The controls' end, expand and hover commands, which LiveViewModel.LoadedAsync assigns once the window has loaded
    /// (LiveViewModel itself Mono can't load): the bound buttons hear of them.
    /// </summary>
    public class LiveClassDealTests
    {
        [Fact]
        public void Commands_assigned_after_loading_reach_the_bound_buttons()
        {
            var deal = new LiveClassDealVModel();
            var changed = new List<string>();
            deal.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            deal.StopLiveICommand = new RelayCommand(() => { });
            deal.ExpandAndCollapICommand = new RelayCommand(() => { });
            deal.MouseEnterICommand = new RelayCommand(() => { });
            deal.MouseLeaveICommand = new RelayCommand(() => { });

            Assert.Equal(new[] { nameof(deal.StopLiveICommand), nameof(deal.ExpandAndCollapICommand), nameof(deal.MouseEnterICommand), nameof(deal.MouseLeaveICommand) }, changed);
        }

        /// <summary>The toolbar (006's LiveClassDeal) rebuilds its camera and microphone buttons on DeviceRefresh.</summary>
        [Fact]
        public void A_lost_microphone_stops_sharing_and_has_the_toolbar_rebuild_its_device_buttons()
        {
            var deal = new LiveClassDealVModel { Micshare = true };
            var told = new List<LiveDealType>();
            deal.LiveDealStatus = (d, type) => told.Add(type);

            deal.UpdateDeviceState(null, false);

            Assert.False(deal.Micshare);
            Assert.Equal(LiveDealType.DeviceRefresh, Assert.Single(told));
        }
    }
}
