using System;
using Galdevio.Mobile.GTO.ViewModels;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.Stock
{
    // The RFP history's date filter: a start after the end is refused, and cancelling hands back the caller's dates.
    public class DateFilterPoupViewModelTests
    {
        [Fact]
        public void StartAfterEndIsRefusedAndCancelRestoresTheCallersRange()
        {
            var from = new DateTime(2024, 3, 1);
            var to = new DateTime(2024, 3, 8);
            var vm = new DateFilterPoupViewModel(from, to);

            // A start after the end is refused.
            vm.FromDate = new DateTime(2024, 3, 10);
            Assert.False(vm.IsRangeValid);
            // An end later the same day as the start is valid again.
            vm.ToDate = new DateTime(2024, 3, 10, 18, 0, 0);
            Assert.True(vm.IsRangeValid);

            // Reset hands back the dates given to the constructor, not the edited ones.
            vm.Reset();
            Assert.Equal(from, vm.FromDate);
            Assert.Equal(to, vm.ToDate);
        }
    }
}
