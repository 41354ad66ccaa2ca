/*
 * Renders a counter as a zero-padded number for a naming scheme, with the allowed maximum derived
 * from the digit count as 10^digits − 1. Once a counter source is attached, the public getters for
 * digits, counter, start number, maximum and duplex flag, and the counter setter, read or write
 * the source instead of the local fields. Constructors set the digit count first, then compute the
 * maximum, then assign the counter through the clamping setter, so the start number takes the
 * clamped value. Save and Load move the local state to and from one INI section under fixed keys.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DocumentCapture
{
    /// <summary>
    /// カウンタ要素。桁数に合わせてゼロ埋めしたカウンタの値を使用する。
    /// </summary>
    public class CounterCharacterNamingItem : INamingSchemeItem, ICloneable, ICounterSource
    {
        /// <summary>
        /// 型ID。
        /// </summary>
        static readonly Guid typeId = new Guid("3245BA93-C27A-451B-98BF-DB2D13A6798F");

        /// <summary>
        /// カウンタのソース。
        /// <para>設定されている場合、このカウンタの設定はソースに委譲される。</para>
        /// </summary>
        private ICounterSource counterSource;

        /// <summary>
        /// カウンタの桁数を取得する。
        /// </summary>
        public int NumberOfDigit
        {
            get
            {
                if (counterSource != null)
                {
                    return counterSource.NumberOfDigit;
                }
                return this.numberOfDigit;
            }
        }

        /// <summary>
        /// Local counter value, used only while no source is attached. The setter keeps it between
        /// 1 and Max, but Load assigns it directly from the document without that check.
        /// </summary>
        private int counter;
        /// <summary>
        /// 現在のカウンタの値。
        /// <para>値は有効な範囲の内にしか設定できない。</para>
        /// </summary>
        public int Counter
        {
            get
            {
                if (counterSource != null)
                {
                    return counterSource.Counter;
                }
                return this.counter;
            }
            set
            {
                if (counterSource != null)
                {
                    counterSource.Counter = value;
                }
                else
                {
                    // Values above Max wrap back to 1 rather than stopping at Max. For example,
                    // with 4 digits Max is 9999, so 10000 becomes 1.
                    if (value > this.Max)
                    {
                        this.counter = 1;
                    }
                    else
                    {
                        // Here the value is already at most Max, so Math.Max is what matters: 0 or
                        // −5 becomes 1.
                        this.counter = Math.Max(1, Math.Min(value, this.Max));
                    }
                }
            }
        }

        private int startNumber;

        /// <summary>
        /// 開始番号を取得する。
        /// </summary>
        public int StartNumber
        {
            get
            {
                if (counterSource != null)
                {
                    return counterSource.StartNumber;
                }
                return startNumber;
            }
        }

        private bool isDirectory;

        private int maxNumber;
        /// <summary>
        /// カウンタの有効な最大値。
        /// </summary>
        public int Max
        {
            get
            {
                if (counterSource != null)
                {
                    return counterSource.Max;
                }
                return this.maxNumber;
            }
        }

        /// <summary>
        /// カウンタの値を保持するかどうかを取得または設定する。
        /// </summary>
        public bool SaveCounter { get; set; }

        /// <summary>
        /// 最大桁数。
        /// </summary>
        private int numberOfDigit = 4;

        private bool isDuplex;
        /// <summary>
        /// 両面かどうか
        /// </summary>
        public bool IsDuplex
        {
            get
            {
                if (counterSource != null)
                {
                    return counterSource.IsDuplex;
                }
                return isDuplex;
            }
        }

        /// <summary>
        /// カウンタ要素の新しいインスタンスを初期化する。
        /// </summary>
        public CounterCharacterNamingItem()
        {
            // Nothing is passed in, so the field initializer's 4 digits apply, and with no source
            // attached the maximum becomes 9999.
            this.SetMaxNumber();
            this.startNumber = 1;
            this.counter = 1;
        }

        private void SetMaxNumber()
        {
            // Reads the NumberOfDigit property, so the width must be set before this runs. For
            // example, 3 digits gives 10^3 − 1 = 999.
            this.maxNumber = (int)Math.Pow(10, this.NumberOfDigit) - 1;
        }

        /// <summary>
        /// 桁数とカウンタを指定してインスタンスを初期化する。
        /// </summary>
        /// <param name="numberOfDigit">カウンタの桁数</param>
        /// <param name="counter">カウンタの初期値</param>
        public CounterCharacterNamingItem(int numberOfDigit, int counter)
        {
            // The width is floored at 1 before the maximum is computed. Assigning Counter before
            // SetMaxNumber would compare against a maximum of 0 and force the counter to 1.
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.SetMaxNumber();
            this.Counter = counter;
            // Reads the property after clamping. For example, 2 digits and counter 150 give Max
            // 99, so the counter wraps to 1 and the start number is also 1.
            this.startNumber = this.Counter;
        }

        public CounterCharacterNamingItem(int numberOfDigit, int counter, bool isDirectory)
        {
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.SetMaxNumber();
            this.Counter = counter;
            this.startNumber = this.Counter;
            this.isDirectory = isDirectory;
            // ディレクトリを指定した場合は両面(-_+)を弾く
            if(isDirectory)
            {
                this.isDuplex = false;
            }
        }

        public CounterCharacterNamingItem(int numberOfDigit, int counter, bool isDuplex, bool isDirectory)
        {
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.SetMaxNumber();
            this.Counter = counter;
            this.startNumber = this.Counter;
            this.isDuplex = isDuplex;
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// カウンタのソースを設定する。
        /// <para>設定されている場合、このカウンタの設定はソースに委譲される。</para>
        /// </summary>
        /// <param name="counter">カウンタのソース</param>
        public void SetCounterSource(ICounterSource counter)
        {
            // Null and the item itself are ignored, because a self-reference would make every
            // delegating getter call itself without end. Once a source is set, this method cannot
            // clear it.
            if (counter != null && !object.ReferenceEquals(counter, this))
            {
                this.counterSource = counter;
            }
        }

        /// <summary>
        /// カウンタ要素が表す文字列を返す。
        /// </summary>
        /// <returns>カウンタ要素が表す文字列</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            string result;

            // Builds a custom numeric format of one "0" per digit, using the local width even when
            // a source is attached. For example, 4 digits and counter 7 give "0007", while a value
            // wider than the pattern prints in full.
            for (int i = 0; i < this.numberOfDigit; i++)
            {
                sb.Append("0");
            }
            if (this.counterSource != null)
            {
                // With a source attached, the source's counter is formatted with the local width.
                result = this.counterSource.Counter.ToString(sb.ToString(), CultureInfo.InvariantCulture);
            }
            else
            {
                result = this.counter.ToString(sb.ToString(), CultureInfo.InvariantCulture);
            }

            return result;
        }

        #region INamingSchemeItem メンバ

        /// <summary>
        /// 項目がイメージのメタデータを表現しているかを判定する
        /// </summary>
        public bool IsImageMetadata { get { return false; } }

        /// <summary>
        /// 項目がディレクトリかどうか
        /// </summary>
        public bool IsDirectory
        {
            get { return this.isDirectory; }
        }

        /// <summary>
        /// 型ID。
        /// </summary>
        public Guid TypeId
        {
            get { return CounterCharacterNamingItem.typeId; }
        }

        /// <summary>
        /// プロパティを格納する。
        /// </summary>
        /// <param name="key">キー文字列</param>
        /// <param name="value">値</param>
        public void SetProperty(string key, object value)
        {
            // 何もしない
        }

        /// <summary>
        /// ドキュメントに情報を保存する。
        /// </summary>
        /// <param name="document">ドキュメント</param>
        /// <param name="sectionName">セクション名</param>
        /// <param name="fileName">保存先ファイル名</param>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);
            // Counter and NumberOfDigit are written from the local fields, while IsFolder and
            // IsDuplex go through properties, and IsDuplex reads from the source when one is
            // attached.
            document.SetValueAsInt(sectionName, "Counter", counter);
            document.SetValueAsInt(sectionName, "NumberOfDigit", numberOfDigit);
            document.SetValueAsInt(sectionName, "SaveCounter", this.SaveCounter ? 1 : 0);
            document.SetValueAsInt(sectionName, "IsDuplex", this.IsDuplex ? 1 : 0);
        }

        /// <summary>
        /// ドキュメントから情報を取得する。
        /// </summary>
        /// <param name="document">ドキュメント</param>
        /// <param name="sectionName">セクション名</param>
        /// <param name="fileName">保存先ファイル名</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // Any nonzero stored value counts as true, and a missing key counts as false.
            this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;
            // Missing Counter or NumberOfDigit keys keep the current local values as defaults.
            this.counter = document.GetValueAsInt(sectionName, "Counter", this.counter);
            this.numberOfDigit = document.GetValueAsInt(sectionName, "NumberOfDigit", this.numberOfDigit);
            // The start number is reset to the loaded counter, and the maximum is recomputed only
            // after the new width is read, so Max matches the loaded digit count.
            this.startNumber = this.counter;
            this.SetMaxNumber();
            this.SaveCounter = document.GetValueAsInt(sectionName, "SaveCounter", 0) == 0 ? false : true;
            this.isDuplex = document.GetValueAsInt(sectionName, "IsDuplex", 0) == 0 ? false : true;
        }
        #endregion


        #region ICloneable メンバ

        /// <summary>
        /// 複製を作成する。
        /// </summary>
        /// <returns>複製</returns>
        public object Clone()
        {
            // Values pass through the delegating properties, so a clone of a sourced item copies
            // the source's current counter and duplex flag. The clone gets no source of its own.
            // The constructor clamps the counter again and makes it the clone's start number.
            return new CounterCharacterNamingItem(this.numberOfDigit, this.Counter, this.IsDuplex, this.IsDirectory)
            {
                SaveCounter = this.SaveCounter
            };
        }
        #endregion

        /// <summary>
        /// この項目の型のIDを取得することができます。
        /// </summary>
        /// <returns>
        /// この項目の型のID
        /// </returns>
        public static Guid GetTypeId()
        {
            // Returns the same GUID as the TypeId property without needing an instance.
            return CounterCharacterNamingItem.typeId;
        }
    }
}
