using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using DocumentCapture.V3.StorageModel;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The preview's in-memory file tree, which the folder tree view binds through Children.
  /// </summary>
  public partial class AppTests
  {
    [Fact]
    public void StorageTree_DeletingTheSelectedSinglePageFileTellsTheTreeView()
    {
      var dir = new DcpImageStorageDirectory(Path.Combine(Path.GetTempPath(), "scan"), true);
      // The file's own constructor needs a save setting and a window for its name check; only its selection counts here.
      var file = (DcpVirtualImageFile)FormatterServices.GetUninitializedObject(typeof(DcpVirtualImageFile));
      file.IsSelected = true;
      dir.Files.Add(file);
      var changed = new List<string>();
      dir.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

      Call(dir, "DeleteSelectedPage");

      Assert.Empty(dir.Files);
      Assert.Contains("Children", changed);
    }
  }
}
