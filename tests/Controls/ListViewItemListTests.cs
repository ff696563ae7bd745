using System.Collections.Generic;
using JalviBex.Controls;
using Xunit;

namespace Security.Tests.Controls
{
    public class ListViewItemListTests
    {
        [Fact]
        public void ChangesAreReportedOnlyWhenTheListChanges()
        {
            ListViewItemList list = new ListViewItemList();
            List<NotifyListChangedAction> seen = new List<NotifyListChangedAction>();
            list.ListChanged += (sender, e) => seen.Add(e.Action);
            ListViewItem first = new ListViewItem(1, null, "a", "b");

            list.Add(first);
            list.Insert(0, new ListViewItem(1, null, "a", "b"));
            Assert.False(list.Remove(new ListViewItem(1, null, "a", "b")));
            list.RemoveAt(5);
            Assert.True(list.Remove(first));
            list.Clear();

            Assert.Equal(new[] { NotifyListChangedAction.Add, NotifyListChangedAction.Add,
                NotifyListChangedAction.Remove, NotifyListChangedAction.Reset }, seen.ToArray());
            Assert.Empty(list);
        }
    }
}
