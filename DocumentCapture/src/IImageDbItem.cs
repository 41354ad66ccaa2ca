/*
 * Contract for a bindable image item in the page list. It carries identity, name, thumbnail and
 * full image, size and position, and selection and visibility state, and inherits
 * INotifyPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using DocumentCapture.V3.StorageModel;

namespace DocumentCapture
{
    public interface IImageDbItem : System.ComponentModel.INotifyPropertyChanged
    {
        Guid Id { get; }
        string Name { get; }
        ImageSource ThumbnailImage { get; }
        ImageSource Image { get; }
        Size Size { get; }
        int Index { get; }
        void FireChange(string propName);

        /// <summary>
        /// 有効なイメージ表示したいときtrue
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// 選択状態時true
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// イメージを削除する
        /// </summary>
        void InvalidateImage();

        /// <summary>
        /// ページの削除状態をセット
        /// </summary>
        /// <param name="value"></param>
        void SetVisible(bool value);

        /// <summary>
        /// IsSelected and this command are the only settable properties; visibility itself changes
        /// through SetVisible.
        /// </summary>
        ICommand IsVisibleCommand { get; set; }
    }
}
