using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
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
    }
}
