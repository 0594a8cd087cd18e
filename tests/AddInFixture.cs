using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Office.Interop.PowerPoint;
using TaldeVia.Helper;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace TaldeVia.Tests
{
    /// <summary>
    /// Loads the add-in once into the stand-in host, as the host does, and talks to it as the helper
    /// does; shuts it down at the end.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        public static readonly string TempFolder = Path.GetFullPath(@"C:\ProgramData\HiClass\BravevioWPSHelper\temp");
        private readonly RequestHandler frames = new RequestHandler();
        private readonly Queue<string> received = new Queue<string>();
        private int decks;
        private bool shutDown;

        public AddInFixture()
        {
            AddIn = new ThisAddIn(Application);
            AddIn.OnStartup();
            Client.Connect(IPAddress.Loopback, 30000);
            Client.ReceiveTimeout = 30000;
            WaitFor(() => ReadLog().Contains("ListenClientConnect"));
        }

        public Application Application { get; } = new Application();

        public ThisAddIn AddIn { get; }

        public TcpClient Client { get; } = new TcpClient();

        public static string ReadLog()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "TaldeVia.log");
            if (!File.Exists(path))
            {
                return "";
            }
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Opens a copy of the 3-slide, 4:3 sample under a name of its own.
        /// </summary>
        public Presentation Open()
        {
            var path = Path.GetFullPath($"deck{++decks}.pptx");
            File.Copy("sample.pptx", path, true);
            return Application.Presentations.Open(path);
        }

        public void Send(string message)
        {
            var data = Encoding.UTF8.GetBytes($"[length={message.Length}]{message}");
            Client.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// The next message about the file, skipping those about others.
        /// </summary>
        public string Receive(string fullName)
        {
            while (true)
            {
                while (received.Count > 0)
                {
                    var message = received.Dequeue();
                    if (message.Contains(fullName))
                    {
                        return message;
                    }
                }
                var buffer = new byte[20000];
                int count = Client.GetStream().Read(buffer, 0, buffer.Length);
                if (count == 0)
                {
                    throw new IOException("the add-in closed the connection");
                }
                foreach (var message in frames.GetActualString(Encoding.UTF8.GetString(buffer, 0, count)))
                {
                    received.Enqueue(message);
                }
            }
        }

        public void ShutDown()
        {
            if (!shutDown)
            {
                shutDown = true;
                AddIn.OnShutdown();
            }
        }

        public void Dispose()
        {
            ShutDown();
            Client.Close();
        }
    }

    /// <summary>
    /// The jobs that need the add-in started, in one class over one add-in; each test's shows are
    /// ended after it, and the shut-down test runs last.
    /// </summary>
    [TestCaseOrderer("TaldeVia.Tests.QuitLast", "TaldeVia.Tests")]
    public partial class AddInTests : IClassFixture<AddInFixture>, IDisposable
    {
        private readonly AddInFixture addIn;
        private readonly List<Presentation> shown = new List<Presentation>();

        public AddInTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        private Presentation Show(bool presenterView, int screenStatus)
        {
            var presentation = addIn.Open();
            shown.Add(presentation);
            SetTriState(presentation.SlideShowSettings, "ShowPresenterView", presenterView ? "msoTrue" : "msoFalse");
            presentation.SlideShowSettings.Run();
            string fullName = presentation.FullName;
            Assert.Equal($"SlideShowBegin::{fullName}::3-1::{screenStatus}", addIn.Receive(fullName));
            Assert.Equal($"SlideSwitch::{fullName}::0", addIn.Receive(fullName));
            return presentation;
        }

        /// <summary>
        /// MsoTriState is embedded in the add-in as an interop type, which another assembly can't
        /// name; these go by its member names.
        /// </summary>
        private static void SetTriState(object target, string property, string value)
        {
            var info = target.GetType().GetProperty(property);
            info.SetValue(target, Enum.Parse(info.PropertyType, value));
        }

        private static string GetTriState(object target, string property)
        {
            return target.GetType().GetProperty(property).GetValue(target).ToString();
        }

        public void Dispose()
        {
            foreach (var presentation in shown)
            {
                presentation.SlideShowWindow?.View.Exit();
            }
        }
    }

    /// <summary>
    /// Runs the shut-down test after all the others.
    /// </summary>
    public class QuitLast : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.Name == nameof(AddInTests.QuitStopsTheServerAndEmptiesTheTempFolder));
        }
    }
}
