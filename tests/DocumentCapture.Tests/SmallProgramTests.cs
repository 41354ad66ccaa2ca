using System.Reflection;
using Xunit;

namespace DocumentCapture.Tests
{
  public class SmallProgramTests
  {
    [Fact]
    public void EncryptedJobDeployCmd_ReturnsZeroWithoutRunOnceFolder()
    {
      var main = Assembly.Load("EncryptedJobDeployCmd").GetType("EncryptedJobDeployCmd.App").GetMethod("Main");
      Assert.Equal(0, main.Invoke(null, new object[] { new string[0] }));
    }
  }
}
