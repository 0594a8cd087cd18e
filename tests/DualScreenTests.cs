/*
 * Drives lecture mode through the add-in's text channel: tests send "fullName::command" strings,
 * read replies with Receive, and check which slide images appear in the temp folder.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace TaldeVia.Tests
{
    // Lecture mode on the test run's two 1280x720 screens, where the sample's 4:3 slides export at 960x720.
    public partial class AddInTests
    {
        /// <summary>
        /// The index goes straight into the file name, so Image(0) is Slide0.png.
        /// </summary>
        private static string Image(int index) => Path.Combine(AddInFixture.TempFolder, $"Slide{index}.png");

        /// <summary>
        /// Switches the presentation to lecture page and returns the one reply that follows.
        /// </summary>
        private string LecturePage(string fullName)
        {
            addIn.Send(fullName + "::ID_ITEM_LNPAGE");
            return addIn.Receive(fullName);
        }

        [Fact]
        public void PresenterViewDecidesTheScreenStatus()
        {
            // Presenter view off is paired with 2 and on with 1.
            Show(false, 2);
            Show(true, 1);
        }

        [Fact]
        public void LecturePageExportsThePreviousSlideAndMovesOnFromSlideOne()
        {
            string fullName = Show(false, 2).FullName;
            // From slide one the reply names slide 1, and Slide0.png holds the 4:3 export: 960x720
            // at the screen's height of 720.
            Assert.Equal($"SlideSwitch::{fullName}::1", LecturePage(fullName));
            using (var image = new Bitmap(Image(0)))
            {
                Assert.Equal(new Size(960, 720), image.Size);
            }
        }

        [Fact]
        public void LectureSlideChangeExportsThePreviousSlideAfterTheTimer()
        {
            var presentation = Show(false, 2);
            LecturePage(presentation.FullName);
            presentation.SlideShowWindow.View.Next();
            Assert.Equal($"SlideSwitch::{presentation.FullName}::2", addIn.Receive(presentation.FullName));
            // The image comes after a timer, so the check waits through WaitFor instead of testing
            // once.
            Assert.True(AddInFixture.WaitFor(() => File.Exists(Image(2))));
        }

        [Fact]
        public void EndOfShowScreenExportsTheLastSlideOnce()
        {
            var presentation = Show(false, 2);
            string fullName = presentation.FullName;
            LecturePage(fullName);
            presentation.SlideShowWindow.View.Next();
            presentation.SlideShowWindow.View.Next();
            Assert.Equal($"SlideSwitch::{fullName}::2", addIn.Receive(fullName));
            Assert.Equal($"LnPageSlideChange::{fullName}", addIn.Receive(fullName));
            // Slide3.png already exists once the LnPageSlideChange reply arrives, and image::0
            // still gets its reply after the wait.
            Assert.True(File.Exists(Image(3)));
            Thread.Sleep(1500);
            addIn.Send(fullName + "::image::0");
            Assert.Equal($"image::{fullName}::0", addIn.Receive(fullName));
        }

        [Fact]
        public void CopyModeExportsNothing()
        {
            var presentation = Show(false, 2);
            LecturePage(presentation.FullName);
            addIn.Send(presentation.FullName + "::ID_ITEM_COPY");
            addIn.Send(presentation.FullName + "::refresh");
            // Drops the refresh reply so the next Receive reads the slide switch.
            addIn.Receive(presentation.FullName);
            presentation.SlideShowWindow.View.Next();
            Assert.Equal($"SlideSwitch::{presentation.FullName}::2", addIn.Receive(presentation.FullName));
            Thread.Sleep(1500);
            // After the same 1.5 s wait, copy mode has written no Slide2.png.
            Assert.False(File.Exists(Image(2)));
        }
    }
}
