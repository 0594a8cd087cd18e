/*
 * Loads the log4net settings from log4net.config in the given install folder and exposes the
 * logger named "App"; if configuring throws, the message goes to Trace and Logger stays null.
 */
using log4net;
using log4net.Config;
using System;
using System.Diagnostics;
using System.IO;

namespace TaldeVia.Helper
{
    class LogHelper
    {
        public LogHelper(string installPath)
        {
            Initialize(installPath);
        }

        public ILog Logger { get; private set; }

        private void Initialize(string installPath)
        {
            try
            {
                XmlConfigurator.Configure(new FileInfo(Path.Combine(installPath, "log4net.config")));
                this.Logger = LogManager.GetLogger("App");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
