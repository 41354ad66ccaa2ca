using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using EvernoteAction.Properties;
using Microsoft.Win32;

namespace Mivolix.Action.EvernoteConnector
{
    [XmlRoot("EvernoteAction")]
    public class EvernoteActionImpl : IXmlSerializable, IAction
    {
        private const string ENScriptKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ENScript.exe";
        private bool shouldCancel; // = false;

        //Constructor
        public EvernoteActionImpl()
        {
            this.Id = Guid.NewGuid();
            this.NoteBook = string.Empty;
        }

        // IXmlSerializable call
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var readerDictionary = new Dictionary<string, XmlElementFoundEventHandler>();
            readerDictionary.Add("Version", () =>
            {
                reader.ReadStartElement();
                var version = new Version(reader.ReadString());
                SerializationUtility.SkipElement(reader);
            });

            readerDictionary.Add("Name", () =>
            {
                this.Name = reader.ReadElementContentAsString();
            });
            readerDictionary.Add("Id", () =>
            {
                this.Id = new Guid(reader.ReadElementContentAsString());
            });
            readerDictionary.Add("NoteBook", () =>
            {
                this.NoteBook = reader.ReadElementContentAsString();
            });

            SerializationUtility.ParseTree(reader, readerDictionary, "EvernoteAction");
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null) return;
            writer.WriteElementString("Version", "1.0");
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("NoteBook", this.NoteBook);
            writer.WriteElementString("Id", this.Id.ToString("D"));
        }

        // IAction Member
        public Guid TypeId
        {
            get
            {
                return new Guid("{F8F56EBC-FE66-4C52-925B-CB2F9115BCF6}");
            }
        }

        public Guid Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string NoteBook
        {
            get;
            set;
        }

        public void SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }

        public void Save(string fileName)
        {
            var serializer = new XmlSerializer(typeof(EvernoteActionImpl));
            using (StreamWriter streamwriter = new StreamWriter(fileName))
            {
                serializer.Serialize(streamwriter, this);
            }
        }

        public bool IsActionValid
        {

            get
            {

                bool ENScriptAvailable = false;

                try
                {
                    using (RegistryKey appPath = Registry.LocalMachine.OpenSubKey(ENScriptKey))
                    {
                        ENScriptAvailable = !(appPath == null);
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }

                return ( ENScriptAvailable );

            }
        }

        public void DoAction()
        {
            if (this.sendFiles.Count == 0)
            {
                return;
            }

            shouldCancel = false;

            try
            {
                using (var appPath = Registry.LocalMachine.OpenSubKey(ENScriptKey))
                {
                    if (appPath == null)
                    {
                        throw new ActionException();
                    }
                    int i = 1;
                    foreach (IFileInfo file in sendFiles)
                    {
                        string enscriptpath = (string)appPath.GetValue("");
                        using (Process proc = new Process())
                        {
                            string arguments = "createNote ";
                            if (!string.IsNullOrEmpty(NoteBook))
                            {
                                arguments = arguments + "/n " + QuoteArgument(NoteBook) + " ";
                            }
                            arguments = arguments + "/s  " + QuoteArgument(file.FileName);
                            proc.StartInfo = new ProcessStartInfo(enscriptpath, arguments)
                            {
                                WindowStyle = ProcessWindowStyle.Hidden,
                                CreateNoWindow = true
                            };
                            proc.StartInfo.UseShellExecute = false;
                            proc.StartInfo.RedirectStandardOutput = true;
                            proc.StartInfo.RedirectStandardError = true;
                            //Specify handlers if you need
                            proc.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                            proc.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                            proc.Start();

                            // Timeout in End
                            proc.WaitForExit(3 * 1000);
                            if (proc.HasExited)
                            {
                                var code = proc.ExitCode;
                                if (code != 0)
                                {
                                    string stdout = proc.StandardOutput.ReadToEnd();
                                    string stderr = proc.StandardError.ReadToEnd();
                                    throw new ActionException(Resources.Message_Error_QuotaExceeded);
                                }
                            }
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(this, new ProgressChangedEventArgs((i) * 100 / this.sendFiles.Count, null));
                            }
                        }
                        i++;
                    }
                }

            }
            catch (Win32Exception)
            {
                return;
            }
            catch (SystemException ex)
            {
                //case SystemException  
                return;

            }


        }

        private static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }
                backslashes = 0;
                builder.Append(c);
            }
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        public string[] GetNotebooks()
        {
            using (var appPath = Registry.LocalMachine.OpenSubKey(ENScriptKey))
            {
                if (appPath == null)
                {
                    throw new ActionException();
                }
                string enscriptpath = (string)appPath.GetValue("");           
                using (Process proc = new Process())
                {
                    proc.StartInfo = new ProcessStartInfo(enscriptpath, "listNotebooks ")
                    {
                        StandardOutputEncoding = System.Text.Encoding.UTF8,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true

                    };
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    //Specify handlers if you need
                    proc.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                    proc.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                    proc.Start();

                    // Timeout in End
                    proc.WaitForExit(3 * 1000);
                    var code = proc.ExitCode;
                    var output = proc.StandardOutput.ReadToEnd();
                    string[] lines = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                   
                    return lines;

                }
            }
        }

        void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            var data = e.Data;
        }

        void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            var data = e.Data;
        }

        public bool Cancel()
        {
            shouldCancel = true;
            return shouldCancel;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        private List<IFileInfo> sendFiles = new List<IFileInfo>();

        public void AddFile(IFileInfo fileInfo)
        {
            this.sendFiles.Add(fileInfo);
        }
    }
}
