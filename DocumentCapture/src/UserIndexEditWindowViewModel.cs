/*
 * Backs the dialog that creates or edits one user-defined index. It holds the index's name, its
 * type and, for the passport and TD1 types, the element it reads. The name is checked in two ways:
 * the setter rejects anything over the length limit, and WPF's IDataErrorInfo lookup runs the
 * CustomValidation rule through the indexer to get error text. Choosing a type raises a change for
 * IsUseElement, and that getter fills Elements and picks a default element as a side effect. Both
 * name checks compare against the static IndexNames list, which each constructor resets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using DocumentCapture.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// 利用者定義 インデックス編集ウィンドウの ViewModel
    /// </summary>
    public class UserIndexEditWindowViewModel : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// 利用者定義インデックス   最大文字数
        /// </summary>
        private const int MaxIndexNameNumber = 30;

        #region プロパティ

        /// <summary>
        /// インデックス名FIELD
        /// </summary>
        private string indexName = null;

        /// <summary>
        /// インデックスタイプFIELD
        /// </summary>
        public GuidInfo indexType = null;

        /// <summary>
        /// 検出文字FIELD
        /// </summary>
        public string indexElement = null;

        /// <summary>
        /// Validator.TryValidateProperty in the indexer reads this attribute and calls
        /// ValidateIndexName with this instance as the context.
        /// </summary>
        [CustomValidation(typeof(UserIndexEditWindowViewModel), "ValidateIndexName")]
        public string IndexName
        {
            get { return this.indexName; }
            set
            {
                // A value longer than 30 characters is refused with an exception before it is
                // stored or announced, so the stored name never exceeds the limit.
                if (value.Length > MaxIndexNameNumber)
                {
                    throw new ArgumentException();
                }

                this.indexName = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IndexName)));
                // HasValidIndexName is computed from indexName, so its change is raised together
                // with the name's.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.HasValidIndexName)));
            }

        }

        /// <summary>
        /// Viewの有効状態をバインドで変更するための プロパティ
        /// </summary>
        public bool HasValidIndexName
        {
            get
            {
                // This is true only when the stored name, untrimmed, is not in IndexNames, is not
                // blank after trimming, and is within the length limit; for example, "  " fails on
                // the blank test.
                return !HasSameName(this.indexName)
                    && !string.IsNullOrEmpty(this.indexName.Trim())
                    && !(this.indexName.Length > MaxIndexNameNumber);
            }
        }

        /// <summary>
        /// IndexTypesBindingSourceをバインド
        /// </summary>
        public GuidInfo IndexType
        {
            get
            {
                return this.indexType;
            }
            set
            {
                this.indexType = value;
                // Only IsUseElement is announced here, because the view re-reads it and that
                // getter is what refreshes Elements and IndexElement for the new type.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsUseElement)));
            }
        }

        /// <summary>
        /// 利用者定義インデックスの作成に用いるインデックスの種類一覧
        /// </summary>
        public ObservableCollection<GuidInfo> IndexTypes { get; private set; }

        /// <summary>
        /// ElementBindingSourceをバインド
        /// </summary>
        public string IndexElement
        {
            get
            {
                return this.indexElement;
            }
            set
            {
                this.indexElement = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IndexElement)));
            }
        }

        /// <summary>
        /// ElementsBindingSourceをバインド
        /// </summary>
        public List<string> Elements { get; private set; }

        /// <summary>
        /// 登録済みインデックスリスト UserIndexSettingsWindow から同期を取る
        /// </summary>
        public static List<string> IndexNames { get; set; } = new List<string>();

        /// <summary>
        /// Viewの有効状態をバインドで変更するための プロパティ
        /// </summary>
        public bool IsUseElement
        {
            get
            {
                // Any type other than OCR or barcode counts as one that uses an element, and so
                // does a null type.
                if (this.IndexType?.Value != OcrFilterSetting.GetTypeId() && this.IndexType?.Value != BarcodeFilterSetting.GetTypeId())
                {
                    this.SetElements();
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Elements)));
                    // An element already chosen is kept; otherwise the first entry of the list
                    // becomes the default. If Elements is still null, the element stays null.
                    this.IndexElement = IndexElement ?? Elements?[0];
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IndexElement)));
                    return true;
                }

                // OCR and barcode indexes carry no element, so any earlier choice is cleared.
                this.IndexElement = null;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IndexElement)));
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Property change通知用のEvent
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="indexNames">ユーザ定義インデックスの名前リスト</param>
        public UserIndexEditWindowViewModel(List<string> indexNames)
        {
            // The entries sit in a fixed order (barcode, OCR, passport, TD1) at positions 0 to 3,
            // and InitializeIndexTypes relies on that order.
            var customItems = new List<GuidInfo>
            {
                new GuidInfo(BarcodeFilterSetting.GetTypeId(), Resources.SeparatorType_BarcodePage),
                new GuidInfo(OcrFilterSetting.GetTypeId(), Resources.SeparatorType_OcrPage),
                new GuidInfo(PassportFilterSetting.GetTypeId(), Resources.String_Passport),
                new GuidInfo(TD1DocFilterSetting.GetTypeId(), Resources.String_TD1Doc),
            };

            this.IndexTypes = new ObservableCollection<GuidInfo>(customItems);

            // 利用者定義インデックスの名前リストを取得
            IndexNames.Clear();
            // IndexNames is static, so this replaces the names that every instance checks against.
            // The list passed in is copied item by item rather than kept.
            foreach (var name in indexNames)
            {
                IndexNames.Add(name);
            }
        }

        /// <summary>
        /// This removes the types whose flag is false. Removal goes from the highest position down
        /// so that each fixed position still points at its original entry; for example, with OCR
        /// and passport off, position 2 and then position 1 are removed, leaving barcode and TD1.
        /// </summary>
        public void InitializeIndexTypes(bool hasBarcode, bool hasOcr, bool hasPassport, bool hasTD1Doc)
        {
            if (!hasTD1Doc)
            {
                this.IndexTypes.RemoveAt(3);
            }

            if (!hasPassport)
            {
                this.IndexTypes.RemoveAt(2);
            }

            if (!hasOcr)
            {
                this.IndexTypes.RemoveAt(1);
            }

            if (!hasBarcode)
            {
                this.IndexTypes.RemoveAt(0);
            }
        }

        public void InitializeIndexElement(string element)
        {
            // The element is set before the dialog shows, so IsUseElement keeps it instead of
            // defaulting to the first entry.
            this.IndexElement = element;
        }

        public string Error
        {
            // No object-level error is reported; errors come only per property, through the
            // indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // The property's current value is read by reflection, so the validator sees the
                // same value the binding sees.
                var propValues = this.GetValue(columnName);

                // 属性の検証
                var results = new List<ValidationResult>();
                Validator.TryValidateProperty(propValues, new ValidationContext(this) { MemberName = columnName }, results);

                // Only the first failure's message is returned, and null tells WPF the property is
                // valid.
                foreach (var result in results)
                {
                    // 検証成功でない場合
                    // メッセージを返す
                    return result.ErrorMessage;
                }

                // エラーなし
                return null;
            }
        }

        /// <summary>
        /// モデルインスタンスから、指定したプロパティの値を取得する
        /// </summary>
        /// <param name="propName">値を取得するプロパティ名</param>
        /// <returns>取得した値</returns>
        public object GetValue(string propName)
        {
            return GetValue(propName, this);
        }

        /// <summary>
        /// モデルインスタンスから、指定したプロパティの値を取得する
        /// </summary>
        /// <param name="propName">値を取得するプロパティ名</param>
        /// <returns>取得した値</returns>
        public object GetValue(string propName, object model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // This looks up a public instance property by name on the model's runtime type.
            return model.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty).GetValue(model);
        }

        /// <summary>
        /// IndexNameプロパティ用 検証関数
        /// </summary>
        /// <param name="value">検証値</param>
        /// <param name="context">ValidationContext</param>
        /// <returns>検証結果</returns>
        public static ValidationResult ValidateIndexName(string value, ValidationContext context)
        {
            // The value argument is not used. The rule reads IndexName from the instance, so it
            // applies only when the context holds this view model.
            if (context?.ObjectInstance is UserIndexEditWindowViewModel vm)
            {
                // Blank names are reported before duplicates. The duplicate check compares the
                // trimmed name, so " A" clashes with an existing "A".
                if (string.IsNullOrEmpty(vm.IndexName?.Trim()))
                {
                    return new ValidationResult(Resources.String_NameInstruction);
                }
                else if (HasSameName(vm.IndexName?.Trim()))
                {
                    return new ValidationResult(Resources.Message_SameNameExist);
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// 既存のインデックスリストに 名前が存在するか判定
        /// </summary>
        /// <param name="name">判定する名前</param>
        /// <returns>判定結果</returns>
        private static bool HasSameName(string name)
        {
            // This is an exact, case-sensitive match against the shared static list.
            return IndexNames.Contains(name);
        }

        private void SetElements()
        {
            // Only passport and TD1 have element lists; for any other type, Elements keeps
            // whatever it held before.
            if (this.IndexType?.Value == PassportFilterSetting.GetTypeId())
            {
                this.Elements = PassportFilterSetting.Elements;
            }

            if (this.IndexType?.Value == TD1DocFilterSetting.GetTypeId())
            {
                this.Elements = TD1DocFilterSetting.Elements;
            }
        }
    }
}
