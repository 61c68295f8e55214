using System;
using Xunit;

namespace Akytos.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void RunUpdatesLayersEachFrameAndDetachesThemOnClose()
        {
            int frames = 0;
            bool detached = false;
            var app = new TestApplication
            {
                Update = (layer, step) =>
                {
                    Assert.True(step.Seconds >= 0);
                    if (++frames == 5) Application.Instance.Close();
                },
                Detach = _ => detached = true
            };

            app.Run();

            Assert.Equal(5, frames);
            Assert.True(detached);
            Assert.Equal("Application", app.ProfileResult.Name);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
