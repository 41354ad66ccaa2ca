/*
 * View model that lets a binding edit the four values of a FrontBackCharacterNamingItem one at a
 * time. Each setter builds a new item from the current one with only that value replaced, assigns
 * it to FrontBackItem, then raises PropertyChanged with the property's name. Getters read from
 * whatever item is current, so the instance passed to the constructor is not changed; callers must
 * read FrontBackItem to get the edited result.
 */
using System.ComponentModel;

namespace DocumentCapture
{
    public class FrontBackNameControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor overwrites this default with its argument, which must not be null for
        /// the getters and setters to work.
        /// </summary>
        public FrontBackCharacterNamingItem FrontBackItem { get; set; } = new FrontBackCharacterNamingItem();

        public FrontBackNameControlViewModel(FrontBackCharacterNamingItem frontBackItem)
        {
            FrontBackItem = frontBackItem;
        }

        public bool IsDirectory
        {
            get { return FrontBackItem.IsDirectory; }
            set
            {
                // The item is rebuilt rather than mutated, copying the other three values into a
                // new instance.
                var changeSetting = new FrontBackCharacterNamingItem(FrontBackItem.IsDuplex, FrontBackItem.FrontCode, FrontBackItem.BackCode, value);
                FrontBackItem = changeSetting;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDirectory"));
            }
        }

        public bool IsDuplex
        {
            get { return FrontBackItem.IsDuplex; }
            set
            {
                // Only IsDuplex changes; codes and directory flag are carried over from the
                // current item.
                var changeSetting = new FrontBackCharacterNamingItem(value, FrontBackItem.FrontCode, FrontBackItem.BackCode, FrontBackItem.IsDirectory);
                FrontBackItem = changeSetting;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDuplex"));
            }
        }

        // 文字入力
        public string FrontCode
        {
            get { return FrontBackItem.FrontCode; }
            set
            {
                // Replacing FrontBackItem does not raise a change event for FrontBackItem itself.
                var changeSetting = new FrontBackCharacterNamingItem(FrontBackItem.IsDuplex, value, FrontBackItem.BackCode, FrontBackItem.IsDirectory);
                FrontBackItem = changeSetting;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FrontCode"));
            }
        }

        // 文字入力
        public string BackCode
        {
            get { return FrontBackItem.BackCode; }
            set
            {
                // Same copy-and-replace as FrontCode, with only BackCode taking the new value.
                var changeSetting = new FrontBackCharacterNamingItem(FrontBackItem.IsDuplex,FrontBackItem.FrontCode, value, FrontBackItem.IsDirectory);
                FrontBackItem = changeSetting;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackCode"));
            }
        }

        /// <summary>
        /// Raised only after FrontBackItem has been replaced, so a handler that reads any property
        /// sees the new item.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
