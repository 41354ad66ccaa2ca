// Stands in for the note service's desktop command-line tool (ENScript.exe), for the two commands
// EvernoteAction runs:
//   createNote [/n notebook] /s file   stores a note holding the file in the notebook
//   listNotebooks                      prints the notebook names, one a line
// Notes are kept as folders <store>/<notebook>/<n>/<file>; the store is the folder named by the
// environment setting ENSCRIPT_NOTES_DIR, else "Notes" beside this program. Exit codes: 0 done,
// 1 wrong command line, 2 the file could not be read.
using System;
using System.IO;
using System.Linq;

namespace ENScript
{
    internal static class Program
    {
        private const string DefaultNotebook = "Default";

        private static int Main(string[] args)
        {
            string store = Environment.GetEnvironmentVariable("ENSCRIPT_NOTES_DIR");
            if (string.IsNullOrEmpty(store))
            {
                store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Notes");
            }
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ENScript createNote [/n notebook] /s file | listNotebooks");
                return 1;
            }
            switch (args[0])
            {
                case "listNotebooks":
                    if (Directory.Exists(store))
                    {
                        foreach (var dir in Directory.GetDirectories(store).OrderBy(d => d))
                        {
                            Console.WriteLine(Path.GetFileName(dir));
                        }
                    }
                    return 0;
                case "createNote":
                    return CreateNote(store, args);
                default:
                    Console.Error.WriteLine("unknown command: " + args[0]);
                    return 1;
            }
        }

        private static int CreateNote(string store, string[] args)
        {
            string notebook = DefaultNotebook;
            string file = null;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "/n": notebook = args[i + 1]; break;
                    case "/s": file = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("unknown option: " + args[i]);
                        return 1;
                }
            }
            if (file == null)
            {
                Console.Error.WriteLine("createNote needs /s file");
                return 1;
            }
            if (!File.Exists(file))
            {
                Console.Error.WriteLine("cannot read " + file);
                return 2;
            }
            string book = Path.Combine(store, notebook);
            Directory.CreateDirectory(book);
            int number = Directory.GetDirectories(book).Length + 1;
            string note = Path.Combine(book, number.ToString());
            Directory.CreateDirectory(note);
            File.Copy(file, Path.Combine(note, Path.GetFileName(file)));
            Console.WriteLine("Note created: " + note);
            return 0;
        }
    }
}
