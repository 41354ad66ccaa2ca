/*
 * View model over a CounterCharacterNamingItem that is rebuilt on every setter. Each change
 * constructs a new item from the current digit count, start number, duplex flag and directory flag
 * with the changed value swapped in. SaveCounter is then copied across, because the constructor
 * calls here do not take it. The default is 3 digits starting at 1, and IsDirectory and IsIndex
 * are plain flags without notifications.
 */
using System;
using System.Collections.ObjectModel;

namespace DocumentCapture
{
    public class CounterNameControlViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private CounterCharacterNamingItem CounterFormat { get; set; } = new CounterCharacterNamingItem(3, 1);

        public CounterNameControlViewModel()
        {
        }

        /// <summary>
        /// Each assignment here rebuilds the item, and IsDirectory is assigned last. The rebuilds
        /// during construction therefore pass IsDirectory as false, and the held item picks up the
        /// flag only at the next setter.
        /// </summary>
        public CounterNameControlViewModel(CounterCharacterNamingItem counterItem)
        {
            NumberOfDigit = counterItem.NumberOfDigit;
            StartNumber = counterItem.StartNumber;
            SaveCounter = counterItem.SaveCounter;

            IsDuplex = counterItem.IsDuplex;
            IsSimplex = !IsDuplex;

            IsDirectory = counterItem.IsDirectory;
        }

        /// <summary>
        /// Digit counts offered for selection, from 1 to 5.
        /// </summary>
        public ReadOnlyCollection<int> AvailableDigits { get; } = new ReadOnlyCollection<int>(new int[] { 1, 2, 3, 4, 5 });

        public int NumberOfDigit
        {
            get
            {
                return CounterFormat.NumberOfDigit;
            }
            set
            {
                var save = CounterFormat.SaveCounter;
                CounterFormat = new CounterCharacterNamingItem(value, CounterFormat.StartNumber, IsDuplex, IsDirectory);
                CounterFormat.SaveCounter = save;
                // A new digit count changes the largest allowed number, so MaxNumberOfDigit and
                // StartNumber are re-announced.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("StartNumber"));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("MaxNumberOfDigit"));
            }
        }

        public int MaxNumberOfDigit
        {
            get
            {
                // Largest value that fits in the digits: 3 digits gives 10^3 − 1 = 999, and 5
                // gives 99999.
                return (int)(Math.Pow(10, NumberOfDigit) - 1);
            }
        }


        public int StartNumber
        {
            get
            {
                return CounterFormat.StartNumber;
            }
            set
            {
                var save = CounterFormat.SaveCounter;
                CounterFormat = new CounterCharacterNamingItem(NumberOfDigit, value, IsDuplex, IsDirectory);
                CounterFormat.SaveCounter = save;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("StartNumber"));
            }
        }

        public bool SaveCounter
        {
            get
            {
                return CounterFormat.SaveCounter;
            }
            set
            {
                // Here the new value is applied after the rebuild instead of the old one being
                // preserved.
                CounterFormat = new CounterCharacterNamingItem(NumberOfDigit, StartNumber, IsDuplex, IsDirectory);
                CounterFormat.SaveCounter = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SaveCounter"));
            }
        }

        public bool IsDirectory { get; set; }
        public bool IsIndex { get; set; }

        public bool IsDisplayCountingMethod
        {
            get
            {
                // The counting-method option is shown when either the directory flag or the index
                // flag is set.
                return IsDirectory || IsIndex;
            }
        }

        public bool IsDuplex
        {
            get
            {
                return CounterFormat.IsDuplex;
            }
            set
            {
                var save = CounterFormat.SaveCounter;
                CounterFormat = new CounterCharacterNamingItem(NumberOfDigit, StartNumber, value, IsDirectory);
                CounterFormat.SaveCounter = save;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsDuplex"));
            }
        }

        public bool IsSimplex
        {
            get
            {
                return !CounterFormat.IsDuplex;
            }
            set
            {
                var save = CounterFormat.SaveCounter;
                // Stored as the inverse, so IsSimplex and IsDuplex always read from the same
                // single flag.
                CounterFormat = new CounterCharacterNamingItem(NumberOfDigit, StartNumber, !value, IsDirectory);
                CounterFormat.SaveCounter = save;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsSimplex"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
