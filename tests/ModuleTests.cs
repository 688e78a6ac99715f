using System;
using System.Linq;
using Telerik.Forums;
using Telerik.Forums.WebControls;
using Xunit;

// The site tests share one running site and its first compilation of the views: they run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Forums.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void HostLoadsTheModuleWithItsFiveToolboxControls()
        {
            var module = new ForumsModule();

            Assert.Equal("Forums", module.Name);
            Assert.Equal("Forums", module.Title);
            Assert.False(string.IsNullOrEmpty(module.Description));
            Assert.Equal(
                new[] { typeof(Telerik.Forums.WebControls.Forums), typeof(ForumList), typeof(SingleForum), typeof(SingleThread), typeof(EditPost) },
                module.Controls.Select(c => c.ControlType).ToArray());
            Assert.All(module.Controls, c => Assert.False(string.IsNullOrEmpty(c.DisplayName)));
        }
    }
}
