using System;
using System.Xml.Serialization;
using Mivolix.Action.Ftp;

namespace Mivolix.Action
{
    /// <summary>
    /// Implementation of the IActionFactory class for creating objects.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        /// <summary>
        /// Unique Type ID.
        /// </summary>
        private readonly Guid supportedTypeId = new Guid(StringTable.LookupString(1293614636));

        /// <summary>
        /// Check if implements object which can create
        /// </summary>
        /// <param name="typeId">Type ID</param>
        /// <returns>If true then implements or false then doesn't implement.</returns>
        public virtual bool IsSupportedType(Guid typeId)
        {
            if (typeId == supportedTypeId)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Create object and return.
         /// </summary>
        /// <param name="typeId">Type ID.</param>
        /// <param name="fileName">File name which is logically mapped.</param>
        /// <returns>The concrete object which implement.
        /// Null then can't implement.</returns>
        public virtual IAction Create(Guid typeId, string fileName)
        {
            // Unsupported type IDs return null before the file is opened, so callers must check
            // for null rather than catch an exception.
            if (IsSupportedType(typeId) == false)
            {
                return null;
            }
            XmlSerializer serror = new XmlSerializer(typeof(FtpActionImpl));
            // The reader is disposed once deserialization finishes, so the file is released before
            // the action is returned. A missing file or malformed XML throws rather than returning
            // null.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
            {
                return (FtpActionImpl)serror.Deserialize(sr);
            }
        }
        /// <summary>
        /// Acquires supported type Guid.
        /// </summary>
        /// <returns>The Array of Type Guid.</returns>
        public Guid[] GetSupportedTypeId()
        {
            // A new array is built on each call, so a caller changing it cannot alter the
            // factory's supported ID.
            Guid[] ty = { supportedTypeId };
            return ty;
        }    
        }
}
