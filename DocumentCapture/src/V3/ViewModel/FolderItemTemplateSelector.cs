/*
 * Picks the WPF data template for each tree item by its runtime type. Directories, virtual image
 * files (split into single-page and multi-page formats) and pages each get their own template;
 * anything else gets null.
 */
using System.Windows;
using System.Windows.Controls;
using DocumentCapture.V3.StorageModel;
namespace DocumentCapture.V3.ViewModel
{
    public class FolderItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FolderTemplate { get; set; }
        public DataTemplate FileTemplate{ get; set; }
        public DataTemplate SingleFileTemplate { get; set; }
        public DataTemplate PageTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DcpImageStorageDirectory) {
                return FolderTemplate;
            }
            var file = item as DcpVirtualImageFile;
            // For a non-file, file is null and this comparison yields null rather than false, so
            // it falls through. Only files known to be single-page get the single-file template.
            if (file?.IsMultiPageFormat == false) {
                return this.SingleFileTemplate;
            }
            // Reached only by multi-page files, since single-page files have already returned.
            if (file != null) {
                return FileTemplate;
            }
            if (item is DcpImagePage) {
                return PageTemplate;
            }
            return null;
        }
    }
}
