using System.Collections.Generic;
using System.Drawing;

namespace DocumentCapture
{
	/// <summary>
	/// ファイル読み込み完了時のデータ受け渡しオブジェクトクラス
	/// </summary>
	internal sealed class FileLoadCompletionParam
	{
		/// <summary>
		/// サムネイル文書情報のリスト
		/// </summary>
		public List<Image> Thumbnails {
			get;
			set;
		}
		/// <summary>
		/// エラーファイルリスト
		/// </summary>
		public List<string> ErrorFiles {
			get;
			set;
		}
		/// <summary>
		/// パスワード保護PDFか
		/// </summary>
		public bool IsEncryptedPdf {
			get;
			set;
		}

		/// <summary>
		/// 処理内容
		/// </summary>
		public FileLoadOperation Operation {
			get;
			set;
		}
		/// <summary>
		/// All properties start at their defaults; Thumbnails and ErrorFiles are null until
		/// assigned.
		/// </summary>
		public FileLoadCompletionParam ()
		{
		}
	}
}
