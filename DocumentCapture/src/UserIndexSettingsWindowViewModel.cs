using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Mivolix.DocumentCaptureCore.ImagingCore;
using DocumentCapture.Utility;

namespace DocumentCapture
{
    /// <summary>
    /// User Index settings screen view model.
    /// </summary>
    public class UserIndexSettingsWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Caps the list length for CanAddIndex and also bounds the suffix search in
        /// getDuplicateName, which tries "(1)" through "(60)".
        /// </summary>
        private const int MaxItemCount = 60;
        /// <summary>
        /// Upper bound for GetDefaultIndexName, which tries the numbers 1 through 99 in turn.
        /// </summary>
        private const int MaxIndexNamingCount = 99;

        /// <summary>
        /// Gets the entries shown in the index list.
        /// </summary>
        public ObservableCollection<StringKeyToInfo> InputKeys { get; private set; } = new ObservableCollection<StringKeyToInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="UserIndexSettingsWindowViewModel" /> class.
        /// When reconfiguring an existing station, creates a view model from the two
        /// settings of log setting and user index setting to be handled.
        /// </summary>
        /// <param name="logSettings">Log setting.</param>
        /// <param name="userIndexSettings">User Index Setting.</param>
        public UserIndexSettingsWindowViewModel(LogSetting logSettings, UserIndexSetting userIndexSettings)
        {
            LogSettings = logSettings;

            // InputKeys is filled in LogSettings order. Every method here uses one position for
            // LogSettings, UserIndexSettings and InputKeys together, so these lists must stay
            // aligned.
            foreach (IndexItem item in LogSettings.GetUserIndexList())
            {
                InputKeys.Add(new StringKeyToInfo(item.Key, item.Name, Utilities.GetIndexCategory(item.Key), item.Element));
            }

            UserIndexSettings = userIndexSettings;

            // AvailableIndexTypes is filled first. InitializeViewModels then resets IndexType
            // before reading the filters, so with no filters IndexType stays the empty Guid.
            InitializeIndexTypes();
            InitializeViewModels();
        }

        private void InitializeIndexType()
        {
            IndexType = new GuidInfo(Guid.Empty, string.Empty);
        }

        private void InitializeViewModels()
        {
            BarcodeFilterSetting barcodeFilterSetting = null;
            OcrFilterSetting ocrFilterSetting = null;
            PassportFilterSetting passportFilterSetting = null;
            TD1DocFilterSetting td1DocFilterSetting = null;

            InitializeIndexType();
            // Only the first filter decides IndexType. The break means at most one sub view model
            // is created here; the others stay null until SelectUserIndex sets them.
            for (int i = 0; i < UserIndexSettings.FilterCount; i++)
            {
                IImageFilterSetting filterSetting = UserIndexSettings.GetItem(i);
                if (filterSetting is BarcodeFilterSetting)
                {
                    barcodeFilterSetting = filterSetting as BarcodeFilterSetting;
                    IndexType = new GuidInfo(BarcodeFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_BarcodePage);
                    break;
                }
                else if (filterSetting is OcrFilterSetting)
                {
                    ocrFilterSetting = filterSetting as OcrFilterSetting;
                    IndexType = new GuidInfo(OcrFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_OcrPage);
                    break;
                }
                else if (filterSetting is PassportFilterSetting)
                {
                    passportFilterSetting = filterSetting as PassportFilterSetting;
                    IndexType = new GuidInfo(PassportFilterSetting.GetTypeId(), Properties.Resources.String_Passport);
                    break;
                }
                else if (filterSetting is TD1DocFilterSetting)
                {
                    td1DocFilterSetting = filterSetting as TD1DocFilterSetting;
                    IndexType = new GuidInfo(TD1DocFilterSetting.GetTypeId(), Properties.Resources.String_TD1Doc);
                    break;
                }
            }

            if (barcodeFilterSetting != null)
            {
                this.BarcodeSettingsViewModel = new BarcodeSettingsViewModel(barcodeFilterSetting.BarcodeSettings);
            }

            if (ocrFilterSetting != null)
            {
                this.OcrSettingsViewModel = new OcrSettingsViewModel(ocrFilterSetting.OcrSettings);
            }

            if (passportFilterSetting != null)
            {
                this.PassportSettingsViewModel = new PassportSettingsViewModel(passportFilterSetting.PassportSettings);
            }

            if (td1DocFilterSetting != null)
            {
                this.TD1DocSettingsViewModel = new TD1DocSettingsViewModel(td1DocFilterSetting.TD1DocSettings);
            }
        }

        /// <summary>
        /// Selects the set at the specified index position.
        /// </summary>
        /// <param name="num">Index number to select.</param>
        public void SelectUserIndex(int num)
        {
            // The filter's runtime type picks which sub view model is rebuilt and what IndexType
            // becomes. The other sub view models keep their earlier instances.
            IImageFilterSetting filterSetting = UserIndexSettings.GetItem(num);
            if (filterSetting is BarcodeFilterSetting)
            {
                var barcodeFilterSetting = filterSetting as BarcodeFilterSetting;
                this.BarcodeSettingsViewModel =
                    new BarcodeSettingsViewModel(barcodeFilterSetting.BarcodeSettings);
                IndexType = new GuidInfo(
                    BarcodeFilterSetting.GetTypeId(),
                    Properties.Resources.SeparatorType_BarcodePage);
            }

            if (filterSetting is OcrFilterSetting)
            {
                var ocrFilterSetting = filterSetting as OcrFilterSetting;
                this.OcrSettingsViewModel = new OcrSettingsViewModel(ocrFilterSetting.OcrSettings);
                this.IndexType = new GuidInfo(
                    OcrFilterSetting.GetTypeId(),
                    Properties.Resources.SeparatorType_OcrPage);
            }

            if (filterSetting is PassportFilterSetting)
            {
                var passportFilterSetting = filterSetting as PassportFilterSetting;
                this.PassportSettingsViewModel = new PassportSettingsViewModel(passportFilterSetting.PassportSettings);
                this.IndexType = new GuidInfo(
                    PassportFilterSetting.GetTypeId(),
                    Properties.Resources.String_Passport);
            }

            if (filterSetting is TD1DocFilterSetting)
            {
                var td1DocFilterSetting = filterSetting as TD1DocFilterSetting;
                this.TD1DocSettingsViewModel = new TD1DocSettingsViewModel(td1DocFilterSetting.TD1DocSettings);
                this.IndexType = new GuidInfo(
                    TD1DocFilterSetting.GetTypeId(),
                    Properties.Resources.String_TD1Doc);
            }

            // This guard tolerates a position that exists in UserIndexSettings but not yet in
            // InputKeys. GetItem is still called first with num.
            if (InputKeys.Count > num)
            {
                InputKeys[num].IsSelected = true;
            }

            // The sub view model and IndexType were replaced above, so every binding that depends
            // on them is refreshed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanAddIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDelIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDupIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndexType)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetRectangle)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreaInfoList)));
        }
        /// <summary>
        /// Adds the user index.
        /// </summary>
        /// <param name="name">Name of the index you want to add.</param>
        /// <param name="type">The type of index to add.</param>
        /// <param name="element">Elements of the index to add.</param>
        /// <returns>
        /// If addition is successful, returns the position of the last index (the number of indexes minus one).
        /// Otherwise, returns -1.
        /// </returns>
        public int AddUserIndex(string name, GuidInfo type, string element = null)
        {
            // A negative number means this type has no free index number left. In that case
            // nothing is added anywhere and -1 is returned.
            int index = UserIndexSettings.GetValidIndexNumber(type.Value);
            if (index < 0)
            {
                return -1;
            }

            // When the key is empty, LogSettings, UserIndexSettings and InputKeys are all left
            // unchanged. The notifications still fire and the return value is still FilterCount -
            // 1.
            string key = Utilities.GetIndexKey(type.Value, index, element);
            if (!string.IsNullOrEmpty(key))
            {
                // The entry is appended to LogSettings, UserIndexSettings and InputKeys in the
                // same order, so the new entry gets the same position in all three.
                LogSettings.AddUserIndex(key, name, Utilities.GetIndexCategory(key), element);

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var barcodeFilterSetting = new BarcodeFilterSetting();
                    barcodeFilterSetting.CreateFilter();
                    // New barcode and OCR fields start with a specific area rather than the whole
                    // page, and with the confirmation dialog on.
                    barcodeFilterSetting.BarcodeSettings.DetectAllArea = false;
                    barcodeFilterSetting.BarcodeSettings.Index = index;
                    barcodeFilterSetting.BarcodeSettings.ShowConfirmationDialog = true;
                    UserIndexSettings.AddFilter(barcodeFilterSetting);
                }

                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var ocrFilterSetting = new OcrFilterSetting();
                    ocrFilterSetting.CreateFilter();
                    ocrFilterSetting.OcrSettings.DetectAllArea = false;
                    ocrFilterSetting.OcrSettings.Index = index;
                    ocrFilterSetting.OcrSettings.ShowConfirmationDialog = true;
                    UserIndexSettings.AddFilter(ocrFilterSetting);
                }

                if (type.Value == PassportFilterSetting.GetTypeId())
                {
                    // These defaults are used only when no passport filter exists yet: the whole
                    // area, the dialog shown, and a target of (0.5, 0.5, 1, 0.5).
                    bool all = true;
                    bool show = true;
                    DcRectangleF target = new DcRectangleF(0.5, 0.5, 1, 0.5);
                    // Passport fields share one set of settings, so a new field copies them from
                    // the existing ones. The loop overwrites on each match, so the last passport
                    // filter wins.
                    foreach (IImageFilterSetting filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == PassportFilterSetting.GetTypeId())
                        {
                            all = (filterSetting as PassportFilterSetting).PassportSettings.DetectAllArea;
                            show = (filterSetting as PassportFilterSetting).PassportSettings.ShowConfirmationDialog;
                            target = (filterSetting as PassportFilterSetting).PassportSettings.TargetArea;
                        }
                    }
                    var passportFilterSetting = new PassportFilterSetting();
                    passportFilterSetting.CreateFilter();
                    passportFilterSetting.PassportSettings.DetectAllArea = all;
                    passportFilterSetting.PassportSettings.Index = index;
                    passportFilterSetting.PassportSettings.ShowConfirmationDialog = show;
                    passportFilterSetting.PassportSettings.TargetArea = target;
                    UserIndexSettings.AddFilter(passportFilterSetting);
                }

                if (type.Value == TD1DocFilterSetting.GetTypeId())
                {
                    // This follows the same sharing rule as passport fields. A new TD-1 field
                    // takes its settings from the last existing TD-1 filter, otherwise the
                    // defaults.
                    bool all = true;
                    bool show = true;
                    DcRectangleF target = new DcRectangleF(0.5, 0.5, 1, 0.5);
                    foreach (var filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == TD1DocFilterSetting.GetTypeId())
                        {
                            all = (filterSetting as TD1DocFilterSetting).TD1DocSettings.DetectAllArea;
                            show = (filterSetting as TD1DocFilterSetting).TD1DocSettings.ShowConfirmationDialog;
                            target = (filterSetting as TD1DocFilterSetting).TD1DocSettings.TargetArea;
                        }
                    }
                    var td1DocFilterSetting = new TD1DocFilterSetting();
                    td1DocFilterSetting.CreateFilter();
                    td1DocFilterSetting.TD1DocSettings.DetectAllArea = all;
                    td1DocFilterSetting.TD1DocSettings.Index = index;
                    td1DocFilterSetting.TD1DocSettings.ShowConfirmationDialog = show;
                    td1DocFilterSetting.TD1DocSettings.TargetArea = target;
                    UserIndexSettings.AddFilter(td1DocFilterSetting);
                }

                InputKeys.Add(new StringKeyToInfo(key, name, Utilities.GetIndexCategory(key), element));
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanAddIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDelIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDupIndex)));

            // Returns the position of the last filter. For example, after an add that leaves 3
            // filters, it returns 2.
            return UserIndexSettings.FilterCount - 1;
        }

        /// <summary>
        /// Adds one field for every passport or TD-1 element of the type chosen in the window. It
        /// returns the last AddUserIndex result, or 0 when the type is neither.
        /// </summary>
        public int AddAllElements(UserIndexEditWindow window)
        {
            // The names are captured once before any add. Names created during this call are
            // therefore not checked against this list.
            List<string> list = new List<string>();
            foreach (var index in this.InputKeys)
            {
                list.Add(index.Name);
            }

            int count = 0;
            if (window.UserIndexType.Value == PassportFilterSetting.GetTypeId())
            {
                foreach (var passportelement in PassportFilterSetting.Elements)
                {
                    string item = passportelement;
                    // When an element name is already taken, a "(n)" suffix is added; the key
                    // still uses the plain element.
                    if (list.Contains(passportelement.Trim()))
                    {
                        item = getDuplicateName(passportelement.Trim());
                    }
                    count = AddUserIndex(item.Trim(), window.UserIndexType, passportelement.Trim());
                    // Stops as soon as the type has no free index number left, so the remaining
                    // elements are skipped.
                    if (!CanCreateIndex(PassportFilterSetting.GetTypeId()))
                    {
                        break;
                    }
                }
            }
            else if (window.UserIndexType.Value == TD1DocFilterSetting.GetTypeId())
            {
                foreach (var td1element in TD1DocFilterSetting.Elements)
                {
                    string item = td1element;
                    if (list.Contains(td1element.Trim()))
                    {
                        item = getDuplicateName(td1element.Trim());
                    }
                    count = AddUserIndex(item.Trim(), window.UserIndexType, td1element.Trim());
                    if (!CanCreateIndex(TD1DocFilterSetting.GetTypeId()))
                    {
                        break;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Apply Confirmation Screen Display Setting to All Elements
        /// </summary>
        /// <param name="value">Whether to enable confirmation screen display settings</param>
        /// <param name="obj">Control type</param>
        public void ApplyAllSettings_ShowConfirmation(bool value, object obj)
        {
            // The inner assignment sets the same value each pass, so the result is the same as a
            // single pass. With no filters, nothing is set.
            for (int i = 0; i < UserIndexSettings.FilterCount; i++)
            {
                // The control's type decides the family. TD-1 and passport settings are shared, so
                // every filter of that family gets the value.
                if (obj is TD1DocSettingsControl)
                {
                    foreach (var filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == TD1DocFilterSetting.GetTypeId())
                        {
                            (filterSetting as TD1DocFilterSetting).TD1DocSettings.ShowConfirmationDialog = value;
                        }
                    }
                }
                else if (obj is PassportSettingsControl)
                {
                    foreach (var filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == PassportFilterSetting.GetTypeId())
                        {
                            (filterSetting as PassportFilterSetting).PassportSettings.ShowConfirmationDialog = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Apply Acquisition area Setting to All Elements
        /// </summary>
        /// <param name="value">Whether to Apply Acquisition area</param>
        /// <param name="obj">Control type</param>
        public void ApplyAllSettings_DetectArea(bool value, object obj)
        {
            for (int i = 0; i < UserIndexSettings.FilterCount; i++)
            {
                // obj must be a StringKeyToInfo. Any other object, or null, leaves every filter
                // unchanged.
                var index = obj as StringKeyToInfo;

                // Keys containing the first identifier string update all TD-1 filters, and keys
                // containing the second update all passport filters.
                if (index?.Key.Contains("e3a04858-9b26-4ed0-9b2a-b95273432f88") == true)
                {
                    foreach (var filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == TD1DocFilterSetting.GetTypeId())
                        {
                            (filterSetting as TD1DocFilterSetting).TD1DocSettings.DetectAllArea = value;
                        }
                    }
                }
                else if (index?.Key.Contains("a43db0e6-c094-46fc-8f77-79a8428f91c0") == true)
                {
                    foreach (var filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == PassportFilterSetting.GetTypeId())
                        {
                            (filterSetting as PassportFilterSetting).PassportSettings.DetectAllArea = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Apply the identification area to all elements
        /// </summary>
        /// <param name="value">Recognition area dimensions</param>
        /// <param name="id">Indexed Search Setting ID</param>
        public void ApplyAllSettings_TargetRectangle(DcRectangleF value, Guid id)
        {
            // As with the other apply methods, repeating the pass gives the same result. An id
            // other than TD-1 or passport changes nothing.
            for (int i = 0; i < UserIndexSettings.FilterCount; i++)
            {
                if (id == TD1DocFilterSetting.GetTypeId())
                {
                    foreach (var filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == TD1DocFilterSetting.GetTypeId())
                        {
                            (filterSetting as TD1DocFilterSetting).TD1DocSettings.TargetArea = value;
                        }
                    }
                }
                else if (id == PassportFilterSetting.GetTypeId())
                {
                    foreach (var filterSetting in UserIndexSettings.Items)
                    {
                        if (filterSetting.TypeId == PassportFilterSetting.GetTypeId())
                        {
                            (filterSetting as PassportFilterSetting).PassportSettings.TargetArea = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the name of the index at the specified index.
        /// </summary>
        /// <param name="index">Index number of subject.</param>
        /// <param name="name">New index name to set.</param>
        public void RenameUserIndex(int index, string name)
        {
            // The name lives in LogSettings and InputKeys only, so both are changed at the same
            // position.
            LogSettings.RenameUserIndex(index, name);
            InputKeys[index].Rename(name);
        }

        /// <summary>
        /// Changes the element at the specified index position.
        /// </summary>
        /// <param name="index">Index number of subject.</param>
        /// <param name="element">New elements to set.</param>
        public void ReSelectElementUserIndex(int index, string element)
        {
            // The element is kept in LogSettings and InputKeys. The filter in UserIndexSettings is
            // not touched.
            LogSettings.ReSelectElementUserIndex(index, element);
            InputKeys[index].ReSelectElement(element);
        }

        /// <summary>
        /// Deletes the index at the specified index position.
        /// </summary>
        /// <param name="index">Index number of subject.</param>
        public void DeleteUserIndex(int index)
        {
            // Removing at the same position from all three stores keeps them aligned for later
            // position-based calls.
            LogSettings.DeleteUserIndex(index);
            UserIndexSettings.Delete(index);
            InputKeys.RemoveAt(index);

            // When the last field is deleted, IndexType goes back to the empty Guid.
            // TargetRectangle then returns DcRectangleF.Empty.
            if (UserIndexSettings.FilterCount == 0)
            {
                InitializeIndexType();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndexType)));
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanAddIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDelIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDupIndex)));
        }

        /// <summary>
        /// Duplicates the index (including settings).
        /// </summary>
        /// <param name="index">The number of the index to duplicate.</param>
        /// <param name="name">Duplicate destination name.</param>
        /// <param name="element">Duplicate destination element.</param>
        /// <returns>
        /// If duplication is successful, returns the position of the last index (the number of indexes minus one).
        /// Otherwise, returns -1.
        /// </returns>
        public int DuplicateUserIndex(int index, string name, string element = null)
        {
            // The name is derived before checking for a free number, so it is computed even when
            // -1 is returned.
            string duplicateName = this.getDuplicateName(name);
            // The type comes from the current IndexType, not from the item at index. The item is
            // cast to that type before it is cloned.
            GuidInfo type = IndexType;
            int indexNumber = UserIndexSettings.GetValidIndexNumber(type.Value);
            if (indexNumber < 0)
            {
                return -1;
            }

            // The clone gets a fresh key built from the new number.
            string key = Utilities.GetIndexKey(type.Value, indexNumber, element);
            if (!string.IsNullOrEmpty(key))
            {
                LogSettings.AddUserIndex(key, duplicateName, Utilities.GetIndexCategory(key), element);

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var barcodeFilterSetting = UserIndexSettings.GetItem(index) as BarcodeFilterSetting;
                    var newBarcodeFilterSetting = (BarcodeFilterSetting)barcodeFilterSetting.Clone();
                    // The clone keeps all of the source's settings except the index number, which
                    // is set to the newly reserved one.
                    newBarcodeFilterSetting.BarcodeSettings.Index = indexNumber;
                    UserIndexSettings.AddFilter(newBarcodeFilterSetting);
                }

                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var ocrFilterSetting = UserIndexSettings.GetItem(index) as OcrFilterSetting;
                    var newOcrFilterSetting = (OcrFilterSetting)ocrFilterSetting.Clone();
                    newOcrFilterSetting.OcrSettings.Index = indexNumber;
                    UserIndexSettings.AddFilter(newOcrFilterSetting);
                }

                if (type.Value == PassportFilterSetting.GetTypeId())
                {
                    var passportFilterSetting = UserIndexSettings.GetItem(index) as PassportFilterSetting;
                    var newPassportFilterSetting = (PassportFilterSetting)passportFilterSetting.Clone();
                    newPassportFilterSetting.PassportSettings.Index = indexNumber;
                    UserIndexSettings.AddFilter(newPassportFilterSetting);
                }

                if (type.Value == TD1DocFilterSetting.GetTypeId())
                {
                    var td1DocFilterSetting = UserIndexSettings.GetItem(index) as TD1DocFilterSetting;
                    var newTD1DocFilterSetting = (TD1DocFilterSetting)td1DocFilterSetting.Clone();
                    newTD1DocFilterSetting.TD1DocSettings.Index = indexNumber;
                    UserIndexSettings.AddFilter(newTD1DocFilterSetting);
                }

                InputKeys.Add(new StringKeyToInfo(key, duplicateName, Utilities.GetIndexCategory(key), element));
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanAddIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDelIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDupIndex)));

            return UserIndexSettings.FilterCount - 1;
        }

        /// <summary>
        /// Builds a name that is not yet in InputKeys. Any "(digits)" groups are removed first,
        /// then "(1)", "(2)" and so on are tried. For example, "Name(2)" becomes "Name" and then
        /// "Name(1)" if that is free. If all 60 are taken, "Name(60)" is returned anyway.
        /// </summary>
        public string getDuplicateName(string name)
        {
            var reg = new Regex(@"\(\d+\)");
            var indexName = reg.Replace(name, string.Empty);

            string duplicateName = indexName;
            for (int i = 0; i < MaxItemCount; i++)
            {
                // The name is passed as an argument, so braces in it are kept as typed.
                duplicateName = string.Format(
                    CultureInfo.CurrentCulture,
                    "{0}({1})",
                    indexName,
                    (i + 1).ToString(CultureInfo.CurrentCulture));
                if (InputKeys.Where((o) => o.Name == duplicateName).FirstOrDefault() == null)
                {
                    break;
                }
            }

            return duplicateName;
        }

        /// <summary>
        /// Determines whether the index can be added.
        /// </summary>
        /// <param name="typeId">ID of the index type to add.</param>
        /// <returns>true if an index can be added; otherwise, returns false.</returns>
        public bool CanCreateIndex(Guid typeId)
        {
            if (UserIndexSettings.GetValidIndexNumber(typeId) >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the default name to assign to the newly added index.
        /// </summary>
        /// <returns>Name of the default index to assign.</returns>
        public string GetDefaultIndexName()
        {
            // Tries the resource text followed by 1, then 2, and so on up to 99, returning the
            // first name not in use. If all are taken, the name ending in 99 is returned.
            string indexName = Properties.Resources.String_Index;
            int index = 1;
            string defName = string.Format(CultureInfo.CurrentCulture, indexName + index.ToString(CultureInfo.CurrentCulture));
            for (int i = index; i <= MaxIndexNamingCount; i++)
            {
                defName = string.Format(
                    CultureInfo.CurrentCulture,
                    indexName + i.ToString(CultureInfo.CurrentCulture));
                if (InputKeys.Where((o) => o.Name == defName).FirstOrDefault() == null)
                {
                    break;
                }
            }

            return defName;
        }

        public string GetNewIndexName(Guid typeId)
        {
            // Any type other than barcode gets the OCR label.
            var indexName = typeId == BarcodeFilterSetting.GetTypeId() ? Properties.Resources.SeparatorType_BarcodePage : Properties.Resources.SeparatorType_OcrPage;
            // The next free number is appended after a space, for example " 4". When none is free,
            // the bare label is returned.
            int validIndexNumber = UserIndexSettings.GetValidIndexNumber(typeId);
            if (validIndexNumber >= 0)
            {
                indexName = indexName + " " + validIndexNumber.ToString(CultureInfo.CurrentCulture);
            }

            return indexName;
        }

        /// <summary>
        /// Copy data (image file path, imaging data) used for index setting to setting.
        /// </summary>
        /// <param name="image">Image data to be copied.</param>
        public void CopyImageData(IImageDatabase image)
        {
            // A null image leaves every filter's image untouched.
            if (image == null)
            {
                return;
            }

            // Every filter receives the same image instance.
            for (int i = 0; i < UserIndexSettings.FilterCount; i++)
            {
                IImageFilterSetting filterSetting = UserIndexSettings.GetItem(i);
                if (filterSetting is BarcodeFilterSetting)
                {
                    (filterSetting as BarcodeFilterSetting).BarcodeSettings.ImageData = image;
                }

                if (filterSetting is OcrFilterSetting)
                {
                    (filterSetting as OcrFilterSetting).OcrSettings.ImageData = image;
                }

                if (filterSetting is PassportFilterSetting)
                {
                    (filterSetting as PassportFilterSetting).PassportSettings.ImageData = image;
                }

                if (filterSetting is TD1DocFilterSetting)
                {
                    (filterSetting as TD1DocFilterSetting).TD1DocSettings.ImageData = image;
                }
            }
        }

        /// <summary>
        /// Gets the list of index types.
        /// </summary>
        private void InitializeIndexTypes()
        {
            var indexTypes = new List<GuidInfo>()
                        {
                            new GuidInfo(BarcodeFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_BarcodePage),
                            new GuidInfo(OcrFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_OcrPage),
                            new GuidInfo(PassportFilterSetting.GetTypeId(), Properties.Resources.String_Passport),
                            new GuidInfo(TD1DocFilterSetting.GetTypeId(), Properties.Resources.String_TD1Doc),
                        };
            this.AvailableIndexTypes = new ReadOnlyCollection<GuidInfo>(indexTypes);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method is called when a change occurs in the selection state of the index list.
        /// </summary>
        /// <param name="e">
        /// Argument of the SelectionChange event.
        /// Contains elements that have changed selection status.
        /// </param>
        internal void InputKeysChanged(SelectionChangedEventArgs e)
        {
            // Mirrors the list control's selection into IsSelected before the dependent Can*
            // properties are refreshed.
            foreach (var removedItem in e.RemovedItems)
            {
                ((StringKeyToInfo)removedItem).IsSelected = false;
            }

            foreach (var addedItem in e.AddedItems)
            {
                ((StringKeyToInfo)addedItem).IsSelected = true;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasSelectedIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveUp)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveDown)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDupIndex)));
        }

        /// <summary>
        /// Raises the elements in the index list.
        /// </summary>
        internal void MoveUpKeys()
        {
            // The positions are taken once and handled in ascending order, so an entry moved up is
            // never moved twice. LogSettings, UserIndexSettings and InputKeys get the same swap.
            foreach (var selected in this.GetSelected())
            {
                this.LogSettings.MoveUpUserIndex(selected);
                this.UserIndexSettings.MoveUpIndex(selected);
                StringKeyToInfo tmp = this.InputKeys[selected];
                this.InputKeys[selected] = this.InputKeys[selected - 1];
                this.InputKeys[selected - 1] = tmp;
                // The selection moves with the entry, so a later selected neighbour still sees the
                // correct state.
                this.InputKeys[selected - 1].IsSelected = true;
                this.InputKeys[selected].IsSelected = false;
            }
        }

        /// <summary>
        /// Descent of elements in the index list.
        /// </summary>
        internal void MoveDownKeys()
        {
            var list = this.GetSelected();

            // Because a move operation takes place, the operation is performed in descending order from the end.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var selected = list[i];
                this.LogSettings.MoveDownUserIndex(selected);
                this.UserIndexSettings.MoveDownIndex(selected);
                StringKeyToInfo tmp = this.InputKeys[selected];
                this.InputKeys[selected] = this.InputKeys[selected + 1];
                this.InputKeys[selected + 1] = tmp;
                this.InputKeys[selected + 1].IsSelected = true;
                this.InputKeys[selected].IsSelected = false;
            }
        }

        /// <summary>
        /// Obtains a list of indexes of elements that are in a selected state among those displayed in the index list.
        /// </summary>
        /// <returns>select element list. If there is no selection, returns an empty list.</returns>
        private List<int> GetSelected()
        {
            var res = new List<int>();
            for (int i = 0; i < this.InputKeys.Count; i++)
            {
                if (this.InputKeys[i].IsSelected)
                {
                    res.Add(i);
                }
            }

            return res;
        }

        /// <summary>
        /// Gets a value indicating whether an index can be added.
        /// </summary>
        public bool CanAddIndex
        {
            get
            {
                // At most 60 entries can be in the list.
                return InputKeys.Count < MaxItemCount;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the index can be deleted.
        /// </summary>
        public bool CanDelIndex
        {
            get
            {
                return InputKeys.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the index can be duplicated.
        /// </summary>
        public bool CanDupIndex
        {
            get
            {
                // A duplicate needs a selected source and a free number for the current IndexType.
                if (!this.HasSelectedIndex)
                {
                    return false;
                }

                if (!CanCreateIndex(this.IndexType.Value))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an index can be enhanced.
        /// </summary>
        public bool CanMoveUp
        {
            get
            {
                if (!this.HasSelectedIndex)
                {
                    return false;
                }

                // False whenever the first entry is among the selected ones, even if other
                // selected entries could still move.
                return !this.InputKeys[0].IsSelected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an index can be lowered.
        /// </summary>
        public bool CanMoveDown
        {
            get
            {
                if (!this.HasSelectedIndex)
                {
                    return false;
                }

                // False whenever the last entry is among the selected ones.
                return !this.InputKeys[this.InputKeys.Count - 1].IsSelected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the index in the index list is selected.
        /// </summary>
        public bool HasSelectedIndex
        {
            get
            {
                var query = this.InputKeys.Where(key => key.IsSelected);

                // Where never returns null. With no selection the count is 0, so the result is
                // false.
                if (query == null)
                {
                    return false;
                }

                return query.Count() > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are images.
        /// </summary>
        public bool HasImage
        {
            get
            {
                // True whenever the list is non-empty; no image data is inspected.
                return InputKeys.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets the identification area display.
        /// </summary>
        public DcRectangleF TargetRectangle
        {
            get
            {
                // Returns Empty when no type is set or the sub view model for the current type has
                // not been created.
                if (this.IndexType.Value == OcrFilterSetting.GetTypeId())
                {
                    if (this.OcrSettingsViewModel == null)
                    {
                        return DcRectangleF.Empty;
                    }

                    return this.OcrSettingsViewModel.TargetRectangle;
                }
                else if (this.IndexType.Value == BarcodeFilterSetting.GetTypeId())
                {
                    if (this.BarcodeSettingsViewModel == null)
                    {
                        return DcRectangleF.Empty;
                    }

                    return this.BarcodeSettingsViewModel.TargetRectangle;
                }
                else if (this.IndexType.Value == PassportFilterSetting.GetTypeId())
                {
                    if (this.PassportSettingsViewModel == null)
                    {
                        return DcRectangleF.Empty;
                    }

                    return this.PassportSettingsViewModel.TargetRectangle;
                }
                else if (this.IndexType.Value == TD1DocFilterSetting.GetTypeId())
                {
                    if (this.TD1DocSettingsViewModel == null)
                    {
                        return DcRectangleF.Empty;
                    }

                    return this.TD1DocSettingsViewModel.TargetRectangle;
                }

                return DcRectangleF.Empty;
            }

            set
            {
                // The setter expects the sub view model for the current type to exist.
                if (this.IndexType.Value == OcrFilterSetting.GetTypeId())
                {
                    this.OcrSettingsViewModel.TargetRectangle = value;
                }
                else if (this.IndexType.Value == BarcodeFilterSetting.GetTypeId())
                {
                    this.BarcodeSettingsViewModel.TargetRectangle = value;
                }
                else if(this.IndexType.Value == PassportFilterSetting.GetTypeId())
                {
                    this.PassportSettingsViewModel.TargetRectangle = value;
                    // The passport area is shared, so every passport filter gets the same
                    // rectangle.
                    this.ApplyAllSettings_TargetRectangle(value, this.IndexType.Value);
                }
                else if (this.IndexType.Value == TD1DocFilterSetting.GetTypeId())
                {
                    this.TD1DocSettingsViewModel.TargetRectangle = value;
                    // The TD-1 area is shared, so every TD-1 filter gets the same rectangle.
                    this.ApplyAllSettings_TargetRectangle(value, this.IndexType.Value);
                }
            }
        }

        /// <summary>
        /// A new collection is built on every read. Each Index is the entry's position in InputKeys
        /// and UserIndexSettings. Passport and TD-1 entries collapse to one area each because they
        /// share a rectangle.
        /// </summary>
        public ObservableCollection<RecognitionAreaInfo> AreaInfoList
        {
            get
            {
                // Areas other than Passport and TD-1 Document come first,
                // followed by one Passport area and one TD-1 Document area.
                ObservableCollection<RecognitionAreaInfo> res = new ObservableCollection<RecognitionAreaInfo>();

                for (int i = 0; i < InputKeys.Count; i++)
                {
                    RecognitionAreaInfo data = new RecognitionAreaInfo();
                    StringKeyToInfo key = this.InputKeys[i];
                    data.Index = i;
                    data.Rectangle = UserIndexSettings.GetRectangle(i);
                    data.IsSelected = key.IsSelected;

                    // Barcode and OCR entries each get their own area.
                    if (key.Type != Properties.Resources.String_Passport && key.Type != Properties.Resources.String_TD1Doc)
                    {
                        res.Add(data);
                    }
                }

                RecognitionAreaInfo passportInfo = this.ExtractFirstElement(Properties.Resources.String_Passport);
                if (passportInfo != null)
                {
                    res.Add(passportInfo);
                }

                RecognitionAreaInfo td1DocInfo = this.ExtractFirstElement(Properties.Resources.String_TD1Doc);
                if (td1DocInfo != null)
                {
                    res.Add(td1DocInfo);
                }

                return res;
            }
        }

        /// <summary>
        /// Returns one area for the given type name. A selected entry takes priority, then the
        /// first entry of that type, and null if there is none. For example, with passport entries
        /// at 2 and 5 and only 5 selected, 5 is returned.
        /// </summary>
        private RecognitionAreaInfo ExtractFirstElement(string typeName)
        {
            RecognitionAreaInfo passportInfo = null;

            //If there is selection, select the first one
            bool isNotSelected = true;
            for (int i = 0; i < this.InputKeys.Count; i++)
            {
                var key = this.InputKeys[i];
                // The flag keeps only the first selected match.
                if (key.Type == typeName && key.IsSelected && isNotSelected)
                {
                    passportInfo = new RecognitionAreaInfo();
                    passportInfo.Index = i;
                    passportInfo.Rectangle = UserIndexSettings.GetRectangle(i);
                    passportInfo.IsSelected = key.IsSelected;
                    isNotSelected = false;
                }
            }

            //If not selected, choose first if there is first Passport/TD1Doc
            for (int i = 0; i < this.InputKeys.Count; i++)
            {
                var key = this.InputKeys[i];
                // This loop can only match when no selected entry of this type was found above.
                if (key.Type == typeName && !key.IsSelected && isNotSelected)
                {
                    passportInfo = new RecognitionAreaInfo();
                    passportInfo.Index = i;
                    passportInfo.Rectangle = UserIndexSettings.GetRectangle(i);
                    passportInfo.IsSelected = key.IsSelected;
                    isNotSelected = false;
                }
            }

            return passportInfo;
        }

        /// <summary>
        /// Gets or sets the view model of the barcode setting screen.
        /// </summary>
        public BarcodeSettingsViewModel BarcodeSettingsViewModel { get; set; }

        /// <summary>
        /// Gets or sets the view model of the OCR settings screen.
        /// </summary>
        public OcrSettingsViewModel OcrSettingsViewModel { get; set; }

        /// <summary>
        /// Gets or sets the view model of Passport setting screen
        /// </summary>
        public PassportSettingsViewModel PassportSettingsViewModel { get; set; }

        /// <summary>
        /// Gets or sets the view model of TD-1 Document setting screen
        /// </summary>
        public TD1DocSettingsViewModel TD1DocSettingsViewModel { get; set; }

        /// <summary>
        /// Gets the list of index types.
        /// </summary>
        public ReadOnlyCollection<GuidInfo> AvailableIndexTypes { get; private set; }

        /// <summary>
        /// Gets or sets the currently selected index type.
        /// </summary>
        public GuidInfo IndexType { get; set; }

        /// <summary>
        /// Gets the index settings for the user.
        /// </summary>
        public UserIndexSetting UserIndexSettings { get; private set; }

        /// <summary>
        /// Gets or sets the log setting.
        /// </summary>
        public LogSetting LogSettings { get; set; }

        /// <summary>
        /// Entry Information View Model (in index list)
        /// </summary>
        public class StringKeyToInfo : INotifyPropertyChanged
        {
            private bool isSelected;

            /// <summary>
            /// Initializes a new instance of the <see cref="StringKeyToInfo" /> class.
            /// </summary>
            /// <param name="value">The key.</param>
            /// <param name="name">The display name.</param>
            /// <param name="type">Type Definition.</param>
            /// <param name="element">The element.</param>
            public StringKeyToInfo(string value, string name, string type, string element = null)
            {
                this.Key = value;
                this.Name = name;
                this.Type = type;
                this.Element = element;
                this.IsSelected = false;
            }

            public bool IsSelected
            {
                get
                {
                    return this.isSelected;
                }

                set
                {
                    this.isSelected = value;
                    // Raised on every set, even when the value is unchanged.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }

            /// <summary>
            /// Gets key for identifying elements. It is not the value stored in the profile,
            /// it is a key that is autonumbered when setting objects are created.
            /// </summary>
            public string Key { get; private set; }

            /// <summary>
            /// Gets the name (initial value or changed value).
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the type
            /// </summary>
            public string Type { get; private set; }

            /// <summary>
            /// Gets the element
            /// </summary>
            public string Element { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets the name of the object as a display string.
            /// </summary>
            /// <returns>The name of the object as a display string.</returns>
            public override string ToString()
            {
                return this.Name;
            }

            /// <summary>
            /// Rename.
            /// </summary>
            /// <param name="name">Name</param>
            public void Rename(string name)
            {
                this.Name = name;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }

            /// <summary>
            /// Reselect Element.
            /// </summary>
            /// <param name="element">Element</param>
            public void ReSelectElement(string element)
            {
                this.Element = element;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Element"));
            }
        }
    }
}
