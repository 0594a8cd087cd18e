using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using TaldeVia.Interface;
using TaldeVia.Manager;
using Xunit;

namespace TaldeVia.Tests
{
    // The single-screen jobs: on the two screens of the test run, presenter view keeps a show on the
    // single-screen path.
    public partial class AddInTests
    {
        /// <summary>
        /// The fixture does not return until "ListenClientConnect" is in the log, so both log lines
        /// are already there when this runs.
        /// </summary>
        [Fact]
        public void StartUpReadsTheSettingsLogsAndTakesTheHelper()
        {
            Assert.Equal("TaldeVia", App.Instance.IniConfig.Copyright);
            Assert.Equal(1, App.Instance.needLog);
            Assert.Contains("AddInPaiVsto start", AddInFixture.ReadLog());
            Assert.Contains("ListenClientConnect", AddInFixture.ReadLog());
        }

        [Fact]
        public void ShowBeginSlideChangesAndEndReachTheHelper()
        {
            // Show has already checked the SlideShowBegin and "SlideSwitch 0" replies, so the show
            // starts on the first slide.
            var presentation = Show(true, 1);
            string fullName = presentation.FullName;
            // The stub raises SlideShowOnNext and then SlideShowNextSlide; the reply gives the new
            // slide as zero-based index 1.
            presentation.SlideShowWindow.View.Next();
            Assert.Equal($"SlideSwitch::{fullName}::1", addIn.Receive(fullName));
            // The stub clears SlideShowWindow before it raises SlideShowEnd, which the add-in
            // passes on as the end message.
            presentation.SlideShowWindow.View.Exit();
            Assert.Equal($"SlideShowEnd::{fullName}", addIn.Receive(fullName));
        }

        [Fact]
        public void HelperCommandsDriveTheShow()
        {
            var presentation = Show(true, 1);
            string fullName = presentation.FullName;
            // A second show is opened after the first, so that commands naming the first file must
            // still reach it. Receive skips this second show's replies because they name another
            // file.
            Show(true, 1);
            addIn.Send(fullName + "::active");
            // Commands are handled on the add-in's side after Send returns, so the test polls:
            // every 100 ms, up to 300 tries.
            Assert.True(AddInFixture.WaitFor(() => GetTriState(presentation.SlideShowWindow, "Active") == "msoTrue"));

            addIn.Send(fullName + "::slideNext");
            Assert.Equal($"SlideSwitch::{fullName}::1", addIn.Receive(fullName));
            addIn.Send(fullName + "::slidePrev");
            Assert.Equal($"SlideSwitch::{fullName}::0", addIn.Receive(fullName));
            // A bare number goes straight to that zero-based index: from 0 to 2, which is the
            // third slide.
            addIn.Send(fullName + "::2");
            Assert.Equal($"SlideSwitch::{fullName}::2", addIn.Receive(fullName));
            // Refresh reports the current index again without moving the show, so it repeats 2.
            addIn.Send(fullName + "::refresh");
            Assert.Equal($"SlideSwitch::{fullName}::2", addIn.Receive(fullName));
            // Index 1 gives the file Slide2.png, so the file name is one-based; the stub writes a
            // blank PNG.
            addIn.Send(fullName + "::image::1");
            Assert.Equal($"image::{fullName}::1", addIn.Receive(fullName));
            Assert.True(File.Exists(Path.Combine(AddInFixture.TempFolder, "Slide2.png")));
            addIn.Send(fullName + "::exitTeachMode");
            Assert.Equal($"SlideShowEnd::{fullName}", addIn.Receive(fullName));
            Assert.Null(presentation.SlideShowWindow);
        }

        /// <summary>
        /// Each case is a command that has no file name, a slide past the 3 the sample has, or a
        /// file name that is not open. Replies naming "fullName.none" would also contain fullName
        /// and would be picked up by Receive, so these cases also show that no reply comes back at
        /// all.
        /// </summary>
        [Theory]
        [InlineData("slideNext")]
        [InlineData("{0}::7")]
        [InlineData("{0}.none::slideNext")]
        [InlineData("{0}.none::2")]
        [InlineData("{0}.none::refresh")]
        [InlineData("{0}.none::image::0")]
        public void AFaultyCommandMovesNothingAndTheNextIsServed(string command)
        {
            string fullName = Show(true, 1).FullName;
            addIn.Send(string.Format(command, fullName));
            addIn.Send(fullName + "::slideNext");
            // The show started at 0, so getting 1 here shows that the faulty command did not move
            // it and that the server kept serving.
            Assert.Equal($"SlideSwitch::{fullName}::1", addIn.Receive(fullName));
            // Refresh confirms that index 1 holds and that no other message is queued before it.
            addIn.Send(fullName + "::refresh");
            Assert.Equal($"SlideSwitch::{fullName}::1", addIn.Receive(fullName));
        }

        [Fact]
        public void NativePresentationRunsMovesAndColoursTheShow()
        {
            // The file is opened without Show because the run is started through the native
            // wrapper. It is added to shown so that Dispose ends its show.
            var presentation = addIn.Open();
            shown.Add(presentation);
            SetTriState(presentation.SlideShowSettings, "ShowPresenterView", "msoTrue");
            INativePresentation native = App.Instance.GetPowerPoint();
            native.SlideRun();
            Assert.Equal(0, native.PageIndex);
            presentation.SlideShowWindow.View.Exit();
            // ChangeSlide takes a one-based slide number while no show runs, and the next SlideRun
            // begins there: slide 2 gives PageIndex 1.
            native.ChangeSlide(2);
            native.SlideRun();
            Assert.Equal(1, native.PageIndex);
            // Go takes a zero-based index, so Go(2) lands on PageIndex 2.
            native.Go(2);
            Assert.Equal(2, native.PageIndex);
            // This returns to index 1, the slide set by ChangeSlide(2), and not to the slide the
            // show was on.
            native.GoCurrentSlide();
            Assert.Equal(1, native.PageIndex);
            // The colour value reaches the show's pointer colour as the same RGB number.
            App.Instance.ActivePresentation.ChangeColor(0x0000FF);
            Assert.Equal(0x0000FF, presentation.SlideShowWindow.View.PointerColor.RGB);
            // The value is set under this file's name but read under a different name, so the test
            // expects a single setting shared by all files.
            NativePresentation.SetSlideClick(presentation.FullName, "slideNext");
            Assert.Equal("slideNext", NativePresentation.GetSlideClick(presentation.FullName + ".other"));

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            Directory.CreateDirectory(desktop);
            // The file on disk has a .pptx extension, while the checks below pass the name without
            // an extension.
            string other = Path.Combine(desktop, "TaldeVia-desktop-check.pptx");
            File.WriteAllText(other, "");
            try
            {
                Assert.True(native.CheckFileNameInDesktop("TaldeVia-desktop-check"));
                Assert.False(native.CheckFileNameInDesktop("TaldeVia-not-there"));
            }
            finally
            {
                // The test file is removed even if an assertion above fails.
                File.Delete(other);
            }
        }

        [Fact]
        public void SlideShowKeysAndClicksMoveTheShow()
        {
            var presentation = Show(true, 1);
            // The show is driven through the add-in's ISlideShow for this file and not through the
            // host's view, so keys and clicks go through SlideShow.
            ISlideShow show = App.Instance.GetPresentation(presentation.FullName).SlideShow;
            show.KeyPressed(Keys.Right);
            Assert.Equal(1, show.PageIndex);
            // With 3 slides, End moves to index 2, PageUp to 1, Home to 0, and a click runs Next
            // and moves to 1.
            show.KeyPressed(Keys.End);
            Assert.Equal(2, show.PageIndex);
            show.KeyPressed(Keys.PageUp);
            Assert.Equal(1, show.PageIndex);
            show.KeyPressed(Keys.Home);
            Assert.Equal(0, show.PageIndex);
            show.OuterClick(new Point(10, 10));
            Assert.Equal(1, show.PageIndex);
            show.KeyPressed(Keys.A);
            Assert.Equal(1, show.PageIndex);
            // Escape ends the show through SlideExit, and the stub then clears SlideShowWindow.
            show.KeyPressed(Keys.Escape);
            Assert.Null(presentation.SlideShowWindow);
        }

        [Fact]
        public void SelectionSetsTheCurrentSlideAndClosingDropsTheWrapper()
        {
            // No show is running here, so the selection reaches the add-in on its own through
            // SlideSelectionChanged.
            var presentation = addIn.Open();
            presentation.Slides[2].Select();
            // Slides[2] is one-based, and the current slide number is kept in the same one-based
            // terms.
            Assert.Equal(2, NativePresentation.GetCurSlideNum(presentation.FullName));
            Assert.NotNull(App.Instance.ActivePresentation);
            Assert.NotNull(NativePresentation.GetPres(presentation.FullName));
            // The stub raises PresentationClose before it removes the presentation, and the
            // wrapper is gone once the close event has been handled.
            presentation.Close();
            Assert.Null(NativePresentation.GetPres(presentation.FullName));
        }

        [Fact]
        public void QuitStopsTheServerAndEmptiesTheTempFolder()
        {
            string fullName = Show(true, 1).FullName;
            // Exporting an image first puts a file in the temp folder, so the emptiness check
            // after shutdown actually tests something.
            addIn.Send(fullName + "::image::0");
            Assert.Equal($"image::{fullName}::0", addIn.Receive(fullName));
            Assert.NotEmpty(Directory.GetFiles(AddInFixture.TempFolder));
            // The fixture's ShutDown is called rather than Dispose; its flag keeps the later
            // Dispose from shutting the add-in down a second time.
            addIn.ShutDown();
            Assert.Empty(Directory.GetFiles(AddInFixture.TempFolder));
            // Once the server has stopped, a new connection to port 30000 is refused.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, 30000));
        }
    }
}
