/*
 * Turns a RichTextBox into an editor for file naming schemes, where each naming item appears as a
 * rounded chip (a Border whose Tag holds the item's Guid) between runs of plain text. Initilialize
 * must run first: it stores the box that every other member uses and replaces the box's copy and
 * paste handling. UpdateFileNameInputBox draws a scheme into the box, and CreateNamingGroup walks
 * the document back into a NamingGroupSchemeItem. Copy packs the selection's chips and text into a
 * FileNamePasteObject. Paste and the public checks keep the box within 30 text characters and 10
 * counted chips.
 */
using DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DocumentCapture
{
    /// <summary>
    /// ファイル名入力ボックスとボタンの連動を行うためのクラス
    /// </summary>
    class ItemNameEditorHelper
    {
        private RichTextBox nameInputBox;
        /// <summary>
        /// Limit on plain-text characters across the whole box, as counted by GetNameLength; pasted
        /// text is cut to fit it.
        /// </summary>
        private const int MaxTextLength = 30;
        /// <summary>
        /// Limit on counted chips; CanAddNameItem and AppendCustomData stop adding at this number.
        /// </summary>
        private const int MaxItemCount = 10;
        /// <summary>
        /// One brush instance, shared as the background of every chip that AppendItem(Guid)
        /// creates.
        /// </summary>
        private SolidColorBrush fileNameBgBrush = new SolidColorBrush(Color.FromRgb(106, 106, 106));
        /// <summary>
        /// Running totals from GetNameLength; AppendCustomData updates its own copy as it inserts,
        /// so it need not walk the document again after each piece.
        /// </summary>
        private struct NameLengthInfo
        {
            public int TextLength;
            public int ItemLength;
        }

        /// <summary>
        /// Serializable so the clipboard can hold the copied chips and text; the type itself serves
        /// as the clipboard format key that FileNamePasteCommand looks for.
        /// </summary>
        [Serializable]
        class FileNamePasteObject
        {
            public List<FileNamePasteItem> Values { get; set; } = new List<FileNamePasteItem>();
        }

        [Serializable]
        class FileNamePasteItem
        {
            /// <summary>
            /// Set for a chip and left Guid.Empty for a text piece, which is how AppendCustomData
            /// tells the two apart.
            /// </summary>
            public Guid ItemId { get; set; }
            public String Text { get; set; }
        }

        public void Initilialize(RichTextBox textBox)
        {
            // Every other member reads this box, so this call must come before any of them.
            nameInputBox = textBox;

            //テキストボックスのコピー＆貼り付け処理を差し替え
            DataObject.AddCopyingHandler(nameInputBox, new DataObjectCopyingEventHandler(FileNameCopyCommand));
            DataObject.AddPastingHandler(nameInputBox, new DataObjectPastingEventHandler(FileNamePasteCommand));
        }

        /// <summary>
        /// テキストボックスの内容を対象ボックスで詳細表示するようにする。
        /// </summary>
        public void UpdateFileNameInputBox(FileNamingScheme fileNamingScheme)
        {
            // Starts from an empty document so the box shows only the given scheme.
            nameInputBox.Document.Blocks.Clear();

            INamingSchemeItem lastItem = null;
            // A null scheme gives a count of 0, leaving the box empty.
            for (int i = 0, count = fileNamingScheme?.Count ?? 0; i < count; i++)
            {
                INamingSchemeItem item = fileNamingScheme?.GetItem(i);

                //date or timeの直後は"_"
                if (lastItem != null && lastItem.IsDirectory == false)
                {
                    // After a non-directory timestamp item, an '_' text goes in before the next
                    // item; e.g. [timestamp, counter] shows as a timestamp chip, '_', then a
                    // counter chip. A timestamp at the end gets no trailing '_'.
                    if (lastItem is DateTimeCharacterNamingItem && i > 0)
                    {
                        AppendItem(new FixedStringCharacterNamingItem("_", false));
                    }
                }

                if (item != null)
                {
                    AppendItem(item);
                }

                // A null item also resets lastItem, so no '_' is added before the item after it.
                lastItem = item;
            }
        }

        private void AppendItem(INamingSchemeItem item)
        {
            // Groups are flattened recursively, so nested groups end up as one flat sequence of
            // text and chips.
            if (item is NamingGroupSchemeItem namingGroupSchemeItem)
            {
                foreach (INamingSchemeItem namingSchemeItem1 in namingGroupSchemeItem.Items)
                {
                    AppendItem(namingSchemeItem1);
                }
            }
            else
            {
                if (item is FixedStringCharacterNamingItem fixStringItem)
                {
                    // Fixed strings go in as plain text rather than chips, which is why
                    // CreateNamingGroup reads text runs back as FixedStringCharacterNamingItem.
                    nameInputBox.AppendText(fixStringItem.NameString);
                    // AppendText adds at the document end while chips are inserted at the caret,
                    // so the caret is moved to the end to keep the next chip after this text.
                    nameInputBox.CaretPosition = nameInputBox.Document.ContentEnd;
                    return;
                }
                // Any other item is shown as a chip keyed by its TypeId; only the type is kept,
                // not the item's settings.
                AppendItem(item.TypeId);
            }
        }

        /// <summary>
        /// ファイル名項目から設定を作成する。
        /// </summary>
        /// <param name="nameSettingsDict">ファイル名記号に対する設定情報。</param>
        public NamingGroupSchemeItem CreateNamingGroup(Dictionary<Guid, INamingSchemeItem> nameSettingsDict, bool asDirectory = false)
        {
            // Walks the document from start to end one context position at a time, turning each
            // text run and each tagged chip into an item, in display order.
            NamingGroupSchemeItem fileNamingGroup = new NamingGroupSchemeItem(asDirectory);
            TextPointer position = nameInputBox.Document.ContentStart;
            while (position.CompareTo(nameInputBox.Document.ContentEnd) < 0)
            {
                TextPointer nextPointer = null;
                TextPointerContext type = position.GetPointerContext(LogicalDirection.Forward);
                switch (type)
                {
                    case TextPointerContext.ElementStart:
                        break;
                    case TextPointerContext.ElementEnd:
                        break;
                    case TextPointerContext.EmbeddedElement:
                        // A chip is recognised by a Border whose Tag is a Guid; other embedded
                        // elements are skipped.
                        object tag = (position.GetAdjacentElement(LogicalDirection.Forward) as Border)?.Tag;
                        if (!(tag is Guid id))
                        {
                            break;
                        }
                        //Commandボタン以外は編集前のリストから取ってくる
                        //(スキャナ等の処理ではオブジェクトの内容が変更されているため)
                        INamingSchemeItem method = FileNamingScheme.Create(id);
                        // Settings from the dictionary replace the fresh default item, so values
                        // configured for that Guid are kept.
                        if (nameSettingsDict.ContainsKey(id))
                        {
                            method = nameSettingsDict[id];
                        }

                        // An id that Create does not know and the dictionary lacks gives null and
                        // adds nothing.
                        if (method == null)
                        {
                            break;
                        }

                        fileNamingGroup.AddItem(method);
                        break;
                    case TextPointerContext.Text:
                        // Text advances past the whole run in one step; each run becomes its own
                        // fixed-string item, so adjacent runs give consecutive items rather than
                        // one merged string.
                        nextPointer = position.GetNextContextPosition(LogicalDirection.Forward);
                        TextRange textRange = new TextRange(position, nextPointer);
                        fileNamingGroup.AddItem(new FixedStringCharacterNamingItem(textRange.Text, false));
                        break;
                    default:
                        break;
                }
                // Cases that did not set nextPointer move forward by one context position,
                // stepping over element starts, element ends and chips.
                position = nextPointer ?? position.GetNextContextPosition(LogicalDirection.Forward);
            }
            return fileNamingGroup;
        }

        /// <summary>
        /// ファイル名記号からアイテム名を取得する
        /// </summary>
        private static string GetItemName(Guid itemId)
        {
            // Maps a chip type id to its localized label; an unknown id falls through to an empty
            // string, giving a chip with no text.
            if (itemId == CounterCharacterNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_Counter;
            }
            if (itemId == DateTimeCharacterNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_TimeStamp;
            }
            if (itemId == BarcodeCharacterNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_Barcode;
            }
            if (itemId == OcrCharacterNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_OCR;
            }
            if (itemId == FormCharacterNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_Form;
            }
            if (itemId == MachineNameNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_ComputerName;
            }
            if (itemId == UserNameNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_UserName;
            }
            if (itemId == JobNameNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_JobName;
            }
            if (itemId == FileNameNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Log_FileName;
            }
            if (itemId == FrontBackCharacterNamingItem.GetTypeId())
            {
                return Properties.Resources.String_Item_FrontBack;
            }

            return string.Empty;
        }

        //ファイル名記号のコピーコマンドをハンドル
        private void FileNameCopyCommand(object sender, DataObjectCopyingEventArgs e)
        {
            // Copy events whose source is not this box are left to default handling.
            if (e.Source != nameInputBox)
            {
                return;
            }

            //埋め込みElementを検出する
            TextPointer position = nameInputBox.Selection.Start;
            FileNamePasteObject obj = new FileNamePasteObject();
            // Walks only the selection, from its start to its end, collecting chips as ids and
            // text as strings in order.
            while (position.CompareTo(nameInputBox.Selection.End) < 0)
            {
                TextPointer nextPointer = null;
                TextPointerContext type = position.GetPointerContext(LogicalDirection.Forward);
                switch (type)
                {
                    case TextPointerContext.ElementStart:
                        break;
                    case TextPointerContext.ElementEnd:
                        break;
                    case TextPointerContext.EmbeddedElement:
                        Border border = position.GetAdjacentElement(LogicalDirection.Forward) as Border;

                        //ボーダーのTagに名前付け情報が格納されている
                        if (!(border?.Tag is Guid id))
                        {
                            break;
                        }

                        obj.Values.Add(new FileNamePasteItem() { ItemId = id });
                        break;
                    case TextPointerContext.Text:
                        nextPointer = position.GetNextContextPosition(LogicalDirection.Forward);
                        TextRange textRange = new TextRange(position, nextPointer);

                        //範囲選択の境界チェック
                        if (nextPointer.CompareTo(nameInputBox.Selection.End) > 0)
                        {
                            // A run that extends past the selection end is cut there; the start
                            // needs no cut because the walk begins at Selection.Start.
                            textRange = new TextRange(position, nameInputBox.Selection.End);
                        }

                        obj.Values.Add(new FileNamePasteItem() { Text = textRange.Text });
                        break;
                    default:
                        break;
                }
                position = nextPointer ?? position.GetNextContextPosition(LogicalDirection.Forward);
            }
            // Stored under the FileNamePasteObject type, which FileNamePasteCommand checks for on
            // paste.
            e.DataObject.SetData(obj);

            //テキストボックス既定の、文字列コピー処理をキャンセル
            e.Handled = true;
        }

        /// <summary>
        /// ファイル名アイテムをテキストボックスへ挿入する（アイテム追加ボタンから呼ばれる）
        /// </summary>
        public void AppendItem(Guid fileNameItemId)
        {
            string itemText = GetItemName(fileNameItemId);

            // Giving the caret position to the constructor inserts the chip there. Its Tag carries
            // the item id that CreateNamingGroup, the copy handler and GetNameLength read back.
            // Nothing here checks MaxItemCount; CanAddNameItem reports whether there is room.
            InlineUIContainer inlineContainer = new InlineUIContainer(new Border
            {
                Background = fileNameBgBrush,
                BorderBrush = Brushes.White,
                UseLayoutRounding = true,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(2, 2, 2, 2),
                Padding = new Thickness(0),
                Tag = fileNameItemId,
                Child = new TextBlock
                {
                    Text = itemText,
                    Padding = new Thickness(0),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(6, 2, 6, 2),
                    Foreground = Brushes.White
                }
            }, nameInputBox.CaretPosition)
            {
                BaselineAlignment = BaselineAlignment.Center,
            };
            // Moving the caret past the new chip keeps a series of AppendItem calls in the order
            // they were made.
            nameInputBox.CaretPosition = inlineContainer.ContentEnd;
        }

        public bool CanAddNameItem
        {
            get
            {
                // True while fewer than 10 counted chips are present; e.g. 9 chips allow one more,
                // and 10 allow none.
                return GetNameLength().ItemLength < MaxItemCount;
            }
        }

        //ファイル名記号の貼り付けコマンドをハンドル
        private void FileNamePasteCommand(object sender, DataObjectPastingEventArgs e)
        {
            //文字列以外はペーストさせない。
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                // Cancelling here does not end the handler; the checks below still run.
                e.CancelCommand();
            }

            if (e.DataObject.GetDataPresent(typeof(FileNamePasteObject)))
            {
                // Chip data is inserted by AppendCustomData, and the default paste is cancelled so
                // that nothing else is inserted with it.
                AppendCustomData(e);
                e.CancelCommand();
                e.Handled = true;
                return;
            }

            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                NameLengthInfo info = GetNameLength();
                //スペースなどの無効文字をトリムする。
                string text = (string)e.DataObject.GetData(DataFormats.UnicodeText);
                string copyText = text;
                // Removes every character found in Path.GetInvalidFileNameChars; e.g. 'a/b'
                // becomes 'ab'.
                text = GetValidFileNameText(copyText);

                //ペーストした結果、文字数が足りていたらペースト実行。
                if (info.TextLength + text.Length >= MaxTextLength)
                {
                    // 置き換えた上で文字列を貼り付ける
                    text = text.Substring(0, Math.Max(0, MaxTextLength - info.TextLength));
                    // When the paste would reach or pass 30 characters, the text is cut to the
                    // room left. E.g. 25 present plus 8 pasted gives 33, so only the first 5 are
                    // inserted. Exactly 30 also takes this path and inserts all of the text.
                    Run run = new Run(text, nameInputBox.CaretPosition);
                    nameInputBox.CaretPosition = run.ContentEnd;

                    // The text was inserted by hand, so the default paste is cancelled.
                    e.CancelCommand();
                    e.Handled = true;
                    return;
                }

                if (text.Length > 0 && copyText != text)
                {
                    // Filtered text that changed is inserted by hand; unchanged text that fits is
                    // left to the default paste.
                    Run run = new Run(text, nameInputBox.CaretPosition);
                    nameInputBox.CaretPosition = run.ContentEnd;

                    e.CancelCommand();
                    e.Handled = true;
                    return;
                }

                //無効な文字だけならペースト動作しない
                if (text.Length == 0 && copyText.Length > 0)
                {
                    // Pasted text made only of invalid characters inserts nothing.
                    e.CancelCommand();
                    e.Handled = true;
                }
            }
        }

        private static string GetValidFileNameText(string text)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();

            foreach (char invalidChar in invalidChars)
            {
                // Each invalid character is removed wherever it occurs, so the result may be
                // empty.
                text = text.Replace(new string(invalidChar, 1), "");
            }

            return text;
        }

        //文字数と項目数をチェック
        public bool CheckNameLength()
        {
            NameLengthInfo info = GetNameLength();
            // Callers check before typed text goes in, so text is refused once 30 characters are
            // there. Items are not typed: 10 items, the most that can be added, still let text in.
            return info.TextLength < MaxTextLength && info.ItemLength <= MaxItemCount;
        }

        /// <summary>
        /// 現在の文字数と項目数を得る（入力不可はノーカウント）
        /// </summary>
        private NameLengthInfo GetNameLength()
        {
            // Counts the characters in every text run and every chip whose Guid
            // FileNamingScheme.Create accepts; element starts and ends add nothing. E.g. text
            // 'scan', a counter chip and '_' give TextLength 5 and ItemLength 1.
            int textLength = 0;
            int itemLength = 0;
            TextPointer position = nameInputBox.Document.ContentStart;
            while (position.CompareTo(nameInputBox.Document.ContentEnd) < 0)
            {
                TextPointer nextPointer = null;
                TextPointerContext type = position.GetPointerContext(LogicalDirection.Forward);
                switch (type)
                {
                    case TextPointerContext.Text:
                        nextPointer = position.GetNextContextPosition(LogicalDirection.Forward);
                        textLength += new TextRange(position, nextPointer).Text.Length;
                        break;
                    case TextPointerContext.EmbeddedElement:
                        object itemId = (position.GetAdjacentElement(LogicalDirection.Forward) as Border)?.Tag;
                        //埋め込み項目のGUIDをチェック。Commandボタンは数に含まれていないためカウントされない。
                        if (itemId is Guid id && FileNamingScheme.Create(id) != null)
                        {
                            itemLength++;
                        }
                        break;
                }
                position = nextPointer ?? position.GetNextContextPosition(LogicalDirection.Forward);
            }
            return new NameLengthInfo
            {
                TextLength = textLength,
                ItemLength = itemLength,
            };
        }

        private void AppendCustomData(DataObjectPastingEventArgs e)
        {
            // Limits are checked against this local copy of the counters, which is updated after
            // each insert.
            NameLengthInfo info = GetNameLength();

            //コピーしたアイテムごとに名前付け項目を表示する
            foreach (var item in (e.DataObject.GetData(typeof(FileNamePasteObject)) as FileNamePasteObject).Values)
            {
                // Chips are added until 10 are counted. Reaching that ends the paste, so any later
                // text pieces are dropped too.
                if (item.ItemId != Guid.Empty)
                {
                    if (info.ItemLength >= MaxItemCount)
                    {
                        return;
                    }

                    AppendItem(item.ItemId);
                    info.ItemLength++;
                    continue;
                }

                //文字列の場合は文字数をチェックして、足りなければ追加
                if (string.IsNullOrEmpty(item.Text))
                {
                    continue;
                }

                if (info.TextLength + item.Text.Length >= MaxTextLength)
                {
                    // Text that would reach 30 characters is cut to the room left and ends the
                    // paste; e.g. with 28 present, 'abc' inserts only 'ab'.
                    Run run = new Run(item.Text.Substring(0, Math.Max(0, MaxTextLength - info.TextLength)),
                                      nameInputBox.CaretPosition);
                    nameInputBox.CaretPosition = run.ContentEnd;
                    return;
                }

                //文字数が足りているので追加する
                Run newRun = new Run(item.Text, nameInputBox.CaretPosition);
                nameInputBox.CaretPosition = newRun.ContentEnd;
                // Keeps the local count in step, so the next piece is checked against the new
                // total.
                info.TextLength += item.Text.Length;
            }
        }
    }
}
