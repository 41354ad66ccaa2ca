/*
 * Recognizes one action type by a fixed GUID and builds that action by deserializing an XML file
 * into PrintActionImpl. IsSupportedType and GetSupportedTypeId report only that GUID, and Create
 * reads the file only when given it.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Mivolix.Action;
using Mivolix.Action.Print;

namespace Mivolix.Action {
	/// <summary>
	/// アクションのファクトリクラスの実装
	/// </summary>
	public class ActionFactory : IActionFactory {

		private readonly Guid printActionGuid = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");

		/// <summary>
		/// 指定したアクションタイプを処理できるかどうか
		/// </summary>
		/// <param name="typeId">アクションタイプのGUID</param>
		/// <returns>指定したアクションタイプを処理する場合true, しない場合flse</returns>
		public virtual bool IsSupportedType(Guid typeId)
		{
			return typeId.Equals(printActionGuid);
		}

		/// <summary>
		/// 指定したアクションタイプのアクションオブジェクトをファイル読み込みして作成する
		/// </summary>
		/// <param name="typeId">アクションタイプのGUID</param>
		/// <param name="fileName">アクションファイルのファイル名</param>
		/// <returns>アクションオブジェクト(1.0.0.0 = IAction ,1.1.0.0 = NoticeAction, 1.1.1.0 =ProcessNoticeAction)</returns>
		public virtual IAction Create(Guid typeId, string fileName)
		{
			if (typeId.Equals(printActionGuid)) {

				XmlSerializer serializer;
				serializer = new XmlSerializer(typeof(PrintActionImpl));
				using (StreamReader streamReader = new StreamReader(fileName))
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					// With DTDs prohibited, a file that contains one makes reading throw. The null
					// resolver keeps any external reference from being fetched.
					settings.DtdProcessing = DtdProcessing.Prohibit;
					settings.XmlResolver = null;
					using (XmlReader xmlReader = XmlReader.Create(streamReader, settings))
					{
						PrintActionImpl printActionImpl;
						// XmlSerializer reports malformed or mismatched XML as
						// InvalidOperationException, so a bad file surfaces here and not as a null
						// result.
						printActionImpl = (PrintActionImpl)(serializer.Deserialize(xmlReader));
						return printActionImpl;
					}
				}
			}

			// An unrecognized type ID yields null rather than an exception, so callers must test
			// the result.
			return null;
		}

		/// <summary>
		/// このファクトリクラスで処理できるアクションタイプのGUIDを取得する
		/// </summary>
		/// <returns>アクションタイプのGUIDのリスト</returns>
		public Guid[] GetSupportedTypeId()
		{
		    return new [] { printActionGuid };
		}
	}
}
