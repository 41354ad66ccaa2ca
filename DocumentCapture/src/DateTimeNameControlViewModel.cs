/*
 * Offers date, time and separator choices as EnumInfo lists and maps the selected entries onto a
 * DateTimeCharacterNamingItem. The lists are built once in the constructor: two from the
 * DateFormat and TimeFormat enums, and one fixed list for separators. Each setter builds a new
 * item stamped with the current time, keeping the other two formats and swapping in the changed
 * one. Each getter finds the list entry whose value matches the item's format.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DocumentCapture
{
    public class DateTimeNameControlViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced as a whole on every format change, so a reference to an earlier item does not
        /// see later changes.
        /// </summary>
        public DateTimeCharacterNamingItem DateTimeFormat { get; set; } = new DateTimeCharacterNamingItem();

        public DateTimeNameControlViewModel(DateTimeCharacterNamingItem dateTimeFormat)
        {
            // The lists are built before DateTimeFormat is assigned, because the getters look up
            // entries in them.
            InitializeDateFormats();
            InitializeTimeFormats();
            InitializeDateSeparatorFormat();

            DateTimeFormat = dateTimeFormat;
        }

        public ReadOnlyCollection<EnumInfo> AvailableTimeFormats { get; private set; }

        public ReadOnlyCollection<EnumInfo> AvailableDateFormats { get; private set; }

        public ReadOnlyCollection<EnumInfo> AvailableDateSeparatorFormats { get; private set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void InitializeDateFormats()
        {
            var infos = new List<EnumInfo>();
            foreach (var value in System.Enum.GetValues(typeof(global::DocumentCapture.DateFormat)))
            {
                string name = value.ToString();
                // Enum names become display text by turning '_' into '-' and "dot" into "."; for
                // example, a name A_BdotC shows as "A-B.C".
                name = name.Replace('_', '-');
                name = name.Replace("dot", ".");
                infos.Add(new EnumInfo((int)value, name));
            }
            AvailableDateFormats = new ReadOnlyCollection<EnumInfo>(infos);
        }
        private void InitializeTimeFormats()
        {
            var infos = new List<EnumInfo>();
            foreach (var value in System.Enum.GetValues(typeof(global::DocumentCapture.TimeFormat)))
            {
                // The None value shows localized resource text instead of its enum name.
                if ((int)value == (int)global::DocumentCapture.TimeFormat.None)
                {
                    infos.Add(new EnumInfo((int)value, Properties.Resources.String_Option_None));
                }
                else
                {
                    string name = value.ToString();
                    name = name.Replace('_', '-');
                    name = name.Replace("dot", ".");
                    infos.Add(new EnumInfo((int)value, name));
                }

            }
            AvailableTimeFormats = new ReadOnlyCollection<EnumInfo>(infos);
        }
        private void InitializeDateSeparatorFormat()
        {
            var infos = new List<EnumInfo>();
            // The separator list is a fixed set of three entries rather than an enumeration of the
            // enum.
            infos.Add(new EnumInfo((int)global::DocumentCapture.DateSeparatorFormat.None, Properties.Resources.String_Option_None));
            infos.Add(new EnumInfo((int)global::DocumentCapture.DateSeparatorFormat.Hyphen, "-"));
            infos.Add(new EnumInfo((int)global::DocumentCapture.DateSeparatorFormat.Underline, "_"));
            AvailableDateSeparatorFormats = new ReadOnlyCollection<EnumInfo>(infos);
        }

        public EnumInfo TimeFormat
        {
            get
            {
                return EnumInfo.Find(AvailableTimeFormats, (int)DateTimeFormat.TimeFormat);
            }
            set
            {
                var timeFormat = (global::DocumentCapture.TimeFormat)value.Value;
                // The current time is passed in, while the date and separator formats carry over
                // from the existing item.
                var newFormat = new DateTimeCharacterNamingItem(System.DateTime.Now, DateTimeFormat.DateFormat, timeFormat, DateTimeFormat.DateSeparatorFormat);
                DateTimeFormat = newFormat;
                // Only TimeFormat is announced; any binding that reads DateTimeFormat directly is
                // not notified.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TimeFormat"));
            }
        }

        public EnumInfo DateFormat
        {
            get
            {
                return EnumInfo.Find(AvailableDateFormats, (int)DateTimeFormat.DateFormat);
            }
            set
            {
                var dateFormat = (global::DocumentCapture.DateFormat)value.Value;
                var newFormat = new DateTimeCharacterNamingItem(System.DateTime.Now, dateFormat, DateTimeFormat.TimeFormat, DateTimeFormat.DateSeparatorFormat);
                DateTimeFormat = newFormat;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DateFormat"));
            }
        }

        public EnumInfo DateSeparatorFormat
        {
            get
            {
                return EnumInfo.Find(AvailableDateSeparatorFormats, (int)DateTimeFormat.DateSeparatorFormat);
            }
            set
            {
                var dateSeparatorFormat = (global::DocumentCapture.DateSeparatorFormat)value.Value;
                var newFormat = new DateTimeCharacterNamingItem(System.DateTime.Now, DateTimeFormat.DateFormat, DateTimeFormat.TimeFormat, dateSeparatorFormat);
                DateTimeFormat = newFormat;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DateSeparatorFormat"));
            }
        }
    }
}
