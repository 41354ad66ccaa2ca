/*
 * Recognises a single action type GUID and rebuilds the matching OpenApplicationActionImpl from
 * its saved XML file. Create calls IsSupportedType first, and GetSupportedTypeId reports that same
 * GUID in a new one-element array.
 */
namespace Mivolix.Action
{
    using Mivolix.Action.OpenApp;
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// ドライブアクションを管理するファクトリクラスの実装
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        /// <summary>
        /// アプリケーションアクション
        /// </summary>
        private readonly Guid appActionGuid = new Guid("{133A67D9-84C2-4e57-8D53-0F984A8147C8}");

        /// <summary>
        /// 指定されたアクションタイプが作成可能かどうかを判定します。
        /// </summary>
        /// <param name="typeId">当該アクションのタイプを指定します。タイプは列挙定数 Guid で指定します。</param>
        /// <returns></returns>
        public virtual bool IsSupportedType(Guid typeId)
        {
            // Only exact equality with appActionGuid passes; the same literal is returned by
            // OpenApplicationActionImpl.TypeId.
            return typeId == this.appActionGuid;
        }


        /// <summary>
        /// 指定された型のアクションを作成する
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public virtual IAction Create(Guid typeId, string fileName)
        {
            if(!IsSupportedType(typeId))
            {
                // An unsupported type yields null rather than an exception, so callers must check
                // the result.
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(OpenApplicationActionImpl));
            // StreamReader throws if the file is missing, and the reader is disposed even when
            // deserialization fails.
            using(StreamReader sr = new StreamReader(fileName))
            {
                return xs.Deserialize(sr) as OpenApplicationActionImpl;
            }
        }


        /// <summary>
        /// アプリアクションにあるサポートタイプを取得します。
        /// </summary>
        /// <returns></returns>
        public Guid[] GetSupportedTypeId()
        {
            return new Guid[]
            {
                this.appActionGuid
            };
        }
    }
}
