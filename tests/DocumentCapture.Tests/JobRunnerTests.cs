using System;
using System.Reflection;
using Xunit;

namespace DocumentCapture.Tests
{
  public class JobRunnerTests
  {
    [Fact]
    public void ApplyJobProperties_SwitchesOntoTheSavedJob()
    {
      var action = Guid.NewGuid();
      var job = new ProjectInfo { Action = new ActionProject { TypeId = Guid.NewGuid(), Uid = Guid.NewGuid() } };
      job.ScanProfile.DocumentSource = DocumentSource.DuplexADF;
      string[] args =
      {
        "/J", "/DocumentSource:ADF", "/Orientation:Landscape", "/PaperSize:A4", "/Resolution:2", "/ImageType:gray",
        "/FileFormat:PDF", "/Action:" + action, "/Copies:3",
      };

      Assembly.Load("JobRunner").GetType("JobRunner.JobCommandManager").GetMethod("ApplyJobProperties").Invoke(null, new object[] { args, job });

      // A plain ADF request keeps the job's duplex feeder; landscape A4 is 11.69 by 8.27 inches.
      Assert.Equal(DocumentSource.DuplexADF, job.ScanProfile.DocumentSource);
      Assert.Equal(11.69, job.ScanProfile.PaperWidth, 2);
      Assert.Equal(8.27, job.ScanProfile.PaperHeight, 2);
      Assert.Equal(600, job.ScanProfile.Resolution);
      Assert.Equal(ImageType.Gray, job.ScanProfile.ImageType);
      Assert.Equal(SaveFormat.PDF, job.ScanProfile.SaveSettings.Format);
      Assert.Equal(action, job.Action.Uid);
      Assert.Equal(3, job.GetAttachedActionProperty("Copies"));
    }
  }
}
