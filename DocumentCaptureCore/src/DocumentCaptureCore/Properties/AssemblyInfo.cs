// log4net reads its configuration (where DCPLog writes) from the file beside the program.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "DocumentCaptureCore.log4net.config", Watch = true)]
