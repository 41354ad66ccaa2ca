using System;
using System.IO;
using ActionExec;
using Mivolix.Action;

namespace ActionExecExample
{
    /// <summary>
    /// Runs one action plug-in on a list of files, as a host hands them to ActionExec:
    ///   ActionExecExample.exe typeId actionDll settingsFile listFile
    /// The settings file is the action's saved &lt;Uid&gt;.xml; the list file is an INI file with
    /// [file], count=N and the keys 1 to N naming the files.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: ActionExecExample.exe typeId actionDll settingsFile listFile");
                return 2;
            }

            try
            {
                var exec = new ActionExecImpl(new Guid(args[0]), Path.GetFullPath(args[1]), Path.GetFullPath(args[2]));
                exec.ProgressChanged += (s, e) => Console.WriteLine("{0}%", e.ProgressPercentage);
                exec.DoAction(Path.GetFullPath(args[3]));
            }
            catch (Exception e) when (e is ActionException || e is IOException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            Console.WriteLine("Done.");
            return 0;
        }
    }
}
