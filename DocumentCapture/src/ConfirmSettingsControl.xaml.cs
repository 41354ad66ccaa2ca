/*
 * Code-behind for choosing a job icon and colour, bound to a ConfirmSettingsControlViewModel set
 * through ViewModel. On load it fills the view model's icon and colour lists, and it lets the user
 * pick a custom image file. The chosen image is scaled to fit 72×72 pixels, stored in the project
 * as JPEG bytes, and the project is switched to custom icon index -1 before the list is reloaded.
 * A list item with ItemType -2 is not kept as a selection; it restores the previous selection and
 * opens the picker.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// ConfirmSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfirmSettingsControl : UserControl
    {
        /// <summary>
        /// OpenFileDialog filter made of description|pattern pairs: first one entry for all
        /// supported types, then one entry per format.
        /// </summary>
        private readonly string FileFilter = string.Concat(
                Properties.Resources.String_AllSupportedFile,
                "|*.jpg;*.bmp;*.tiff;*tif;*.jpe;*.jpeg;*.png;" +
                "|JPEG|*.jpg;*.jpe;*.jpeg" +
                "|BITMAP|*.bmp;" +
                "|TIFF|*.tiff;*.tif" +
                "|PNG|*.png");

        private ConfirmSettingsControlViewModel viewModel;

        /// <summary>
        /// Viewmodel
        /// </summary>
        public ConfirmSettingsControlViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                viewModel = value;
                // Setting DataContext along with the field makes the bindings follow the newly
                // assigned view model.
                DataContext = value;
            }
        }
        
        /// <summary>
        /// initialize
        /// </summary>
        public ConfirmSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewModel must be assigned before the control loads, because this handler
            // dereferences it.
            ViewModel.LoadJobIcons();
            ViewModel.LoadJobIconColor();
        }

        /// <summary>
        /// Job iconlist selection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void jobIconList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is ConfirmSettingsControlViewModel.JobIconViewModel)
            {
                // An item of type -2 acts as a command rather than a choice, so the previous
                // selection (or else the first item) is put back before the picker is shown.
                if (((ConfirmSettingsControlViewModel.JobIconViewModel)e.AddedItems[0]).ItemType == -2)
                {
                    try
                    {
                        // Dispatcher.Invoke runs the restore synchronously; any error is swallowed
                        // and the picker still opens.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (e.RemovedItems != null)
                            {
                                jobIconList.SelectedItem = e.RemovedItems[0];
                            }
                            else if (jobIconList.Items.Count > 0)
                            {
                                jobIconList.SelectedIndex = 0;
                            }
                        }));
                    }
                    catch { }
                    ShowJobIconSelector();
                }
                // Runs whether or not the picker was shown, so the icon-bound properties are
                // always re-read.
                viewModel.UpdateJobIcon();
            }
        }

        /// <summary>
        /// Job icon color selection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconColorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.UpdateJobIcon();
        }

        /// <summary>
        /// show icon selector
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void jobIconSettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            ShowJobIconSelector();
        }

        /// <summary>
        /// Show job icon selector
        /// </summary>
        private void ShowJobIconSelector()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = FileFilter;

            if (dialog.ShowDialog() == true)
            {
                // Failures in reading, scaling or encoding happen before JobIconData is assigned,
                // so they leave the project's icon data unchanged.
                try
                {
                    IBitmapImage bmp = DcBitmapFactory.CreateBitmap(dialog.FileName);

                    // The scale fits the image into a 72-pixel square while keeping its aspect
                    // ratio; for example, 144×96 gives scaleX 0.5 and scaleY 0.75, so scale is 0.5
                    // and the result is 72×48.
                    var scaleX = 72f / bmp.PixelWidth;
                    var scaleY = 72f / bmp.PixelHeight;
                    var scale = Math.Min(scaleX, scaleY);

                    scaleX = bmp.PixelWidth * scale;
                    scaleY = bmp.PixelHeight * scale;

                    bmp = bmp.ResizeImage((int)Math.Round(scaleX), (int)Math.Round(scaleY), DcBitmapScalingMode.NearestNeighbor);
                    using (var stream = new MemoryStream())
                    {
                        DcBitmapEncoder.Save(bmp, stream, ImageFileType.Jpeg, new Dictionary<string, string>());
                        viewModel.Project.JobIconData = stream.ToArray();
                        // Index -1 marks the project as using its stored custom image, and
                        // LoadJobIcons adds an extra entry for that case.
                        viewModel.Project.JobIconIndex = -1;   
                    }
                    viewModel.LoadJobIcons();
                }
                catch { }
            }
        }
    }
}
