// Stand-in for the SFTP helper program that FtpAction starts for protocol 1. It takes the
// arguments by position as the action passes them and uploads over SFTP (SSH.NET):
//   -i sftp://HOST USER PASSWORD LOCALFILE REMOTEPATH TARGETDIR FILENAME PORT -e [--overwrite]
//   -i sftp://HOST USER PASSWORD LOCALFILE REMOTEPATH -r FILENAME PORT -test   (upload, then remove)
// Exit codes: 0 done, 1 no connection, 2 login refused, 3 remote folder missing, 4 transfer
// failed, 5 the file is already there (without --overwrite), -1 wrong arguments.
using System;
using System.IO;
using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace WinSCP
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 10 || args[0] != "-i" || !args[1].StartsWith("sftp://"))
            {
                return -1;
            }
            bool test = args[9] == "-test";
            string remotePath = args[5];
            string targetDir = test ? "/" : args[6];
            string fileName = args[7];
            bool overwrite = Array.IndexOf(args, "--overwrite") >= 0;
            using (SftpClient client = new SftpClient(args[1].Substring(7), int.Parse(args[8]), args[2], args[3]))
            {
                Console.WriteLine("Authenticating...");
                try
                {
                    client.Connect();
                }
                catch (SshAuthenticationException)
                {
                    return 2;
                }
                catch (Exception ex) when (ex is SocketException || ex is SshException)
                {
                    return 1;
                }
                Console.WriteLine("Authenticated.");
                Console.WriteLine("Changing directory...");
                try
                {
                    client.ChangeDirectory(remotePath);
                }
                catch (SftpPathNotFoundException)
                {
                    return 3;
                }
                Console.WriteLine("Directory changed.");
                try
                {
                    if (targetDir != "/")
                    {
                        Console.WriteLine("Creating directory...");
                        string dir = string.Empty;
                        foreach (string part in targetDir.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            dir += part + "/";
                            if (!client.Exists(dir))
                            {
                                client.CreateDirectory(dir);
                            }
                        }
                        Console.WriteLine("Directory created.");
                    }
                    string remoteFile = targetDir.TrimStart('/') + fileName;
                    if (!test && !overwrite && client.Exists(remoteFile))
                    {
                        return 5;
                    }
                    using (FileStream input = File.OpenRead(args[4]))
                    {
                        client.UploadFile(input, remoteFile, true);
                    }
                    if (test)
                    {
                        client.DeleteFile(remoteFile);
                    }
                }
                catch (Exception ex) when (ex is SshException || ex is IOException)
                {
                    return 4;
                }
            }
            return 0;
        }
    }
}
