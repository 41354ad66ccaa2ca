/*
 * Presents one image file as a page that carries a page number and a selection flag. Selection is
 * mirrored in both directions with the object the image file returns for "ViewModel.PageInfo".
 * Changes on that object are read back by reflection in PageInfo_PropertyChanged, and changes made
 * here are written to it by SetIsSelectedForDependentObject. A volatile flag keeps the two
 * directions from calling each other in a loop. The displayed Name combines the stored page number
 * with the image file's "Index" property plus one.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media.Imaging;
using Mivolix.Imaging.IO;
using System.Reflection;
using DocumentCapture.Properties;

namespace DocumentCapture.V3.StorageModel
{
    public class DcpImagePage : IPage, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// イメージファイル
        /// </summary>
        private readonly IImageFile file;
        /// <summary>
        /// このページが何番目にあるのか
        /// </summary>
        private int pageNumber;
        private bool isSelected;
        private volatile bool updatingSelectionState = false;
        private Guid imageId;

        public DcpImagePage(IImageFile file, int pageNumber)
        {
            this.file = file;
            this.pageNumber = pageNumber;
            // The "Id" property is unboxed directly, so the constructor throws if the image file
            // returns anything other than a Guid there.
            imageId = (Guid)file.GetProperty("Id");
            AttachPropertyChanged(file);
        }


        // プレビュー側でIsSelectedのイベントハンドラを登録しているのでイベント発生タイミングを操作できない
        // プレビュー側でIsSelectedが変更されたときに実用ページ側に反映されない場合があるので、
        // プレビュー側でIsSelectedが変更されたときはプレビューではなくこちらで反映する
        private void AttachPropertyChanged(IImageFile file)
        {
            var obj = file.GetProperty("ViewModel.PageInfo") as INotifyPropertyChanged;
            if (obj != null)
            {
                obj.PropertyChanged += PageInfo_PropertyChanged;
            }
        }

        private void PageInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsSelected))
            {
                // A sender without a readable IsSelected property, or one whose value is not a
                // bool, makes this block throw; the exception is swallowed and the page keeps its
                // current state.
                try
                {
                    PropertyInfo pi = sender.GetType().GetProperty(nameof(IsSelected));
                    IsSelected = (bool) pi.GetValue(sender);
                }
                catch {}
            }
        }

        /// <summary>
        /// このページが選択されているかどうか
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set {
                // Writing PageInfo below raises its PropertyChanged, which comes back into this
                // setter through PageInfo_PropertyChanged; the flag makes that nested call return
                // at once.
                if (updatingSelectionState)
                    return;
                try
                {
                    updatingSelectionState = true;
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                    SetIsSelectedForDependentObject(value);
                }
                catch {}
                // The reset sits after the catch, so an exception from a handler or from
                // reflection cannot leave the flag set and block later updates.
                updatingSelectionState = false;
            }
        }

        private void SetIsSelectedForDependentObject(bool value)
        {
            var obj = file.GetProperty("ViewModel.PageInfo");
            var pi = obj?.GetType()?.GetProperty(nameof(IsSelected));
            // When PageInfo is absent or lacks the property, the comparison is null != value,
            // which is true, and the null-conditional SetValue then does nothing.
            if (pi?.GetValue(obj) as bool? != value) // 値が同じ時も設定すると延々とIsSelectedに設定してしまうので値を見て設定するかどうか判定する
            {
                pi?.SetValue(obj, value);
            }
        }

        /// <summary>
        /// 取得する
        /// </summary>
        public string Name
        {
            // For pageNumber 2 and an image "Index" of 4, this yields the page label followed by
            // "2 (5)".
            get { return Resources.String_Page + pageNumber.ToString(CultureInfo.CurrentCulture) + " (" +  GetPageIndexNumber().ToString(CultureInfo.CurrentCulture) + ")"; }
        }

        public int GetPageIndexNumber()
        {
            return (int)file.GetProperty("Index") + 1;
        }

        public int GetPageNumber()
        {
            return this.pageNumber;
        }

        public Mivolix.Imaging.IO.IImageFile ImageFile { get { return file; } }

        public BitmapSource Image
        {
            get
            {
                return null;
            }
        }

        public void SetPageNumber(int pageNumer)
        {
            this.pageNumber = pageNumer;
            // Only Name is announced, since the page number is shown through Name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }
    }
}
