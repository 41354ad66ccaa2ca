using System;
using System.Xml;

namespace Mivolix.Action.OpenFolder
{
    public partial class OpenFolderActionImpl
    {
        /// <summary>
        /// The element readers of ReadXml: each reads its element whole and sets the value on the
        /// action being read.
        /// </summary>
        private sealed partial class ReadContext
        {
            /// <summary>
            /// The header holds the type id; a file of another action type is refused.
            /// </summary>
            public void ReadHeader()
            {
                if (new Guid(Reader.ReadElementContentAsString()) != Owner.TypeId)
                {
                    throw new ActionException(ErrorMessages.DisplayError());
                }
            }

            public void ReadFormatVersion()
            {
                FormatVersion = new Version(Reader.ReadElementContentAsString());
            }

            public void ReadName()
            {
                Owner.Name = Reader.ReadElementContentAsString();
            }

            public void ReadId()
            {
                Owner.Id = new Guid(Reader.ReadElementContentAsString());
            }

            public void ReadTargetFolder()
            {
                Owner.TargetFolder = Reader.ReadElementContentAsString();
            }

            public void ReadOpenFolder()
            {
                Owner.OpenFolder = bool.Parse(Reader.ReadElementContentAsString());
            }

            public void ReadPassword()
            {
                Owner.Password = FileProtection.Unprotect(Reader.ReadElementContentAsString());
            }

            public void ReadUserName()
            {
                Owner.UserName = Reader.ReadElementContentAsString();
            }

            public void ReadOverwriteFile()
            {
                Owner.OverwriteFile = bool.Parse(Reader.ReadElementContentAsString());
            }
        }
    }
}
