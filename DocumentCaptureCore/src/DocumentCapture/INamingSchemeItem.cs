using System;

namespace DocumentCapture
{
	/// <summary>
	/// 出力設定名詳細設定項目が持つべき機能のインタフェース。
	/// </summary>
	public interface INamingSchemeItem : ICloneable
	{
		#region パブリックメソッド
	
		/// <summary>
		/// フォルダかどうかを取得する。
		/// </summary>
		bool IsDirectory
		{
			// Tells a folder part of the output path apart from a file-name part.
			get;
		}

		/// <summary>
		/// 識別子を取得する。
		/// </summary>
		Guid TypeId
		{
			// Identifies the item kind.
			get;
		}

		/// <summary>
		/// 画像情報項目かどうか
		/// </summary>
		bool IsImageMetadata
		{
			// True when the item takes its text from image information.
			get;
		}

		/// <summary>
		/// プロパティを設定する。
		/// </summary>
		/// <param name="key">プロパティのキー。</param>
		/// <param name="value">プロパティの値。</param>
		void SetProperty(string key, object value);

		/// <summary>
		/// 項目の情報を Ini ファイルに保存する。
		/// </summary>
		/// <param name="document">Ini ドキュメント。</param>
		/// <param name="sectionName">セクション名。</param>
		/// <param name="fileName">ファイル名。</param>
		void Save(IniDocument document, string sectionName, string fileName);

		/// <summary>
		/// 項目の情報を Ini ファイルから読み込む。
		/// </summary>
		/// <param name="document">Ini ドキュメント。</param>
		/// <param name="sectionName">セクション名。</param>
		/// <param name="fileName">ファイル名。</param>
		void Load(IniDocument document, string sectionName, string fileName);

		#endregion
	}
}
