/*
 * Launches an external program on a list of collected files. The program receives the quoted file
 * paths, the quoted folder of the first file, or a user template with placeholders filled in.
 * Callers add files with AddFile, then DoAction checks that the program exists and picks an
 * argument builder by ParameterType. GetRunner decides whether the program is started directly or
 * through wscript.exe. The settings round-trip as XML: Save and the factory's loader use
 * XmlSerializer, which calls WriteXml and ReadXml.
 */
namespace Mivolix.Action.OpenApp
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// アプリケーションを起動するアクションクラス
    /// </summary>
    [XmlRoot("OpenApplicationAction")]
    public class OpenApplicationActionImpl : IAction, IXmlSerializable
    {
        /// <summary>
        /// アプリケーションアクション
        /// </summary>
        private readonly Guid appActionGuid = new Guid("{133A67D9-84C2-4e57-8D53-0F984A8147C8}");

        /// <summary>
        /// 処理対象のファイル
        /// </summary>
        private List<IFileInfo> sendFiles = new List<IFileInfo>();

        /// <summary>
        /// 新しい識別子でアクションを作成する
        /// </summary>
        public OpenApplicationActionImpl()
        {
            // XmlSerializer runs this constructor before ReadXml, so a loaded file without an Id
            // element keeps this random value.
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// アプリケーションのパス
        /// </summary>
        public string AppPath
        {
            get;
            set;
        }

        /// <summary>
        /// アプリを起動するときの引数
        /// </summary>
        public string Parameter
        {
            get;
            set;
        }

        /// <summary>
        /// アプリを起動する時の引数のタイプ
        /// </summary>
        public ParameterType ParameterType
        {
            get;
            set;
        }

        /// <summary>
        /// 起動するアプリケーションの実行ファイルを取得
        /// </summary>
        /// <param name="filePath">アプリケーションのパス</param>
        /// <returns></returns>
        private IAppExec GetRunner(string filePath)
        {
            // The comparison is exact and case-sensitive: 'run.js' and 'run.vbs' go through
            // wscript.exe, while 'RUN.JS' or any other path is started directly.
            string ext = Path.GetExtension(filePath);

            if(ext == ".js" || ext == ".vbs")
            {
                return new ScriptRunner(filePath);
            }
            else
            {
                return new ExeRunner(filePath);
            }
        }

        /// <summary>
        /// フォルダのフルパスを取得する
        /// </summary>
        /// <returns></returns>
        private string GetFolder()
        {
            // Only the first file decides the folder; DoAction returns early on an empty list, so
            // index 0 exists here. For 'C:\data\a.txt' the result is '"C:\data"', quoted so that a
            // path with spaces stays one argument.
            var folder = Path.GetDirectoryName(this.sendFiles[0].FileName);
            return "\"" + folder + "\"";
        }

        /// <summary>
        /// フォルダパスを指定してアプリケーションを起動する
        /// </summary>
        private void OpenWithFolder()
        {
            GetRunner(this.AppPath).Start(GetFolder());
        }

        /// <summary>
        /// ファイルパスを指定してアプリケーションを起動する
        /// </summary>
        private void OpenWithFile()
        {
            var param = GetFiles();
            GetRunner(this.AppPath).Start(param);
        }

        /// <summary>
        /// ユーザーの指定したパラメータを指定してアプリケーションを起動する
        /// </summary>
        private void OpenWithUserDefinedParameter()
        {
            // Placeholders match case-sensitively in two spellings each, so '%FILE' stays as
            // typed. For example, '-i %file -o %Folder' with files C:\x\a.txt and C:\x\b.txt
            // becomes '-i "C:\x\a.txt" "C:\x\b.txt"  -o "C:\x"'.
            var param = new StringBuilder(this.Parameter);
            // Both strings are built even when the template has no placeholder; replacing '%File'
            // before '%Folder' is harmless because neither token contains the other.
            param.Replace("%File", GetFiles());
            param.Replace("%file", GetFiles());
            param.Replace("%Folder", GetFolder());
            param.Replace("%folder", GetFolder());
            var cmd = param.ToString();

            GetRunner(this.AppPath).Start(cmd);
        }

        /// <summary>
        /// 変換するファイルを取得する
        /// </summary>
        /// <returns></returns>
        private string GetFiles()
        {
            // Each path is quoted and followed by one space, so the single file 'a b.txt' gives
            // '"a b.txt" '; an empty list gives an empty string.
            var param = string.Empty;
            foreach(var data in this.sendFiles)
            {
                param += "\"" + data.FileName + "\" ";
            }
            return param;
        }

        /// <summary>
        /// アクション対象のファイルを指定する
        /// </summary>
        /// <param name="fileInfo"></param>
        public void AddFile(IFileInfo fileInfo)
        {
            // There is no duplicate check, so a file added twice is passed twice.
            this.sendFiles.Add(fileInfo);
        }

        /// <summary>
        /// このアクションを実行する
        /// </summary>
        public void DoAction()
        {
            // With no files, nothing is launched and no error is raised, even when AppPath is
            // wrong.
            if(this.sendFiles.Count == 0)
            {
                return;
            }

            // File.Exists is false for a null or empty AppPath, so an unset path fails here before
            // any process starts.
            if(!File.Exists(this.AppPath))
            {
                throw new ActionException("Cannot find executable file. Location at:" + this.AppPath);
            }

            Debug.WriteLine("Open app: " + this.AppPath);

            try
            {
                // A value outside the three named members reaches default and launches nothing.
                switch(this.ParameterType)
                {
                    case ParameterType.FilePath:
                        OpenWithFile();
                        break;
                    case ParameterType.FolderPath:
                        OpenWithFolder();
                        break;
                    case ParameterType.UserDefined:
                        OpenWithUserDefinedParameter();
                        break;
                    default:
                        break;
                }
            }
            catch(Win32Exception ex)
            {
                // Launch failures are rewrapped with the localized message, and the original
                // exception is kept as the inner exception.
                throw new ActionException(CreateErrorMessage(), ex);
            }
            catch(FileNotFoundException ex)
            {
                throw new ActionException(CreateErrorMessage(), ex);
            }
        }

        private string CreateErrorMessage()
        {
            // Line feeds in the resource text become Environment.NewLine, and then {0} is filled
            // with AppPath.
            var msg = OpenApplicationAction.Properties.Resources.Message_ApplicationNotFound;
            msg = msg.Replace("\n", Environment.NewLine);
            msg = string.Format(msg, this.AppPath);

            return msg;
        }

        /// <summary>
        /// 当該アクションの識別子
        /// </summary>
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// 当該アクションの名称
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// このアクションの設定をファイルに保存する
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            // XmlSerializer writes the OpenApplicationAction root element named by XmlRoot and
            // calls WriteXml for its content; StreamWriter overwrites any existing file.
            XmlSerializer xs = new XmlSerializer(typeof(OpenApplicationActionImpl));
            using(StreamWriter sr = new StreamWriter(fileName))
            {
                xs.Serialize(sr, this);
            }
        }

        /// <summary>
        /// このアクションの指定された名前のパラメーターを設定する
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void SetParameter(string name, object value)
        {
            // Every call throws NotSupportedException, and so does Cancel.
            throw new NotSupportedException();
        }

        /// <summary>
        /// アクションのタイプ
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return this.appActionGuid;
            }
        }

        public bool Cancel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 実行状況が変わった時のイベント
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Each handler must consume its whole element, because ParseTree loops on the reader
            // position. Elements may arrive in any order, and unknown elements are skipped.
            var readerDictionary = new Dictionary<string, XmlElementFoundEventHandler>();

            //バージョン基準
            readerDictionary.Add("Version", () =>
            {
                //先頭Elementはバージョンから始まる
                reader.ReadStartElement();//"Version1.0"
                // The text must parse as System.Version or the whole load throws; SkipElement then
                // moves past the closing tag.
                var ver = new System.Version(reader.ReadString());
                SerializationUtility.SkipElement(reader);
            });
            readerDictionary.Add("Name", () =>
            {
                // An empty element reads as an empty string, so a Name saved as null reloads as
                // ''.
                this.Name = reader.ReadElementContentAsString();
            });
            readerDictionary.Add("Id", () =>
            {
                this.Id = new Guid(reader.ReadElementContentAsString());
            });
            readerDictionary.Add("Parameter", () =>
            {
                this.Parameter = reader.ReadElementContentAsString();
            });
            readerDictionary.Add("AppPath", () =>
            {
                this.AppPath = reader.ReadElementContentAsString();
            });
            readerDictionary.Add("ParameterType", () =>
            {
                // Enum.Parse is case-sensitive here and throws for a name that is not a
                // ParameterType member.
                this.ParameterType = (ParameterType)Enum.Parse(typeof(ParameterType), reader.ReadElementContentAsString());
            });

            // XmlSerializer leaves the reader on the root element; ParseTree reads its children
            // and consumes the end tag.
            SerializationUtility.ParseTree(reader, readerDictionary, "OpenApplicationAction");
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Version", "1.0");
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("Id", this.Id.ToString("D"));
            writer.WriteElementString("AppPath", AppPath);
            writer.WriteElementString("Parameter", Parameter);
            // The enum is stored by member name, for example 'FolderPath', which is the form
            // ReadXml parses back.
            writer.WriteElementString("ParameterType", this.ParameterType.ToString());
        }

        /// <summary>
        /// 起動するアプリケーションの実行ファイルを取得する
        /// </summary>
        private interface IAppExec
        {
            /// <summary>
            /// アプリケーションを起動する
            /// </summary>
            /// <param name="cmd"></param>
            /// <returns></returns>
            int Start(string cmd);
        }

        /// <summary>
        /// 実行ファイルを実行する
        /// </summary>
        private class ExeRunner : IAppExec
        {
            /// <summary>
            /// パス
            /// </summary>
            private string exePath;

            public ExeRunner(string filePath)
            {
                this.exePath = filePath;
            }

            /// <summary>
            /// 0を返す
            /// </summary>
            /// <param name="cmd"></param>
            /// <returns></returns>
            public int Start(string cmd)
            {
                // Returns 0 as soon as the process is started, without waiting for its exit.
                Process.Start(this.exePath, cmd);
                return 0;
            }
        }

        private class ScriptRunner : IAppExec
        {
            private string scriptPath;

            public ScriptRunner(string filePath)
            {
                this.scriptPath = filePath;
            }

            public int Start(string cmd)
            {
                // For 'C:\s\run.vbs' with argument '"a.txt" ', the command line becomes
                // '"C:\s\run.vbs" "a.txt" '.
                Process.Start("wscript.exe", "\"" + this.scriptPath + "\" " + cmd);
                return 0;
            }
        }
    }

    /// <summary>
    /// 指定引数のタイプ
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// WriteXml persists these member names as text, so renaming one stops saved files from
        /// loading.
        /// </summary>
        FilePath,
        FolderPath,
        UserDefined
    }
}
