using System;
using System.Globalization;
using System.Reflection;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The General tab's job-settings password: written through JobProtectionTool with the
  /// arguments the tab builds, then checked the way the tab and the job list check it.
  /// </summary>
  public class EnvironmentSettingsTests
  {
    private static readonly Type Utility = Assembly.Load("DocumentCapture").GetType("DocumentCapture.ApplicationUtility", true);

    private static object CallUtility(string method, params object[] args)
    {
      try
      {
        return Utility.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
      }
      catch (TargetInvocationException e)
      {
        throw e.InnerException;
      }
    }

    [Fact]
    public void JobSettingsPassword_SetThroughTheToolIsCheckedByTheApplication()
    {
      // As AppSetting_GeneralControl.SaveProtectionSettings builds them.
      var salt = Guid.NewGuid();
      var hash = (string)CallUtility("GetSecureHash", "secret", salt.ToString(), 200000, 32);
      var toolOption = string.Format(CultureInfo.InvariantCulture,
        "/update /salt:{0} /hash:{1} /ver:{2} /iter:{3} /dkLen:{4}", salt, hash, "2.0", 200000, 32);
      try
      {
        Assert.Equal(0, JobProtectionTool.App.Main(toolOption.Split(' ')));

        Assert.True((bool)Utility.GetProperty("IsJobProtected").GetValue(null));
        Assert.True((bool)CallUtility("ValidateJobProtectionHash", "secret"));
        Assert.False((bool)CallUtility("ValidateJobProtectionHash", "Secret"));
      }
      finally
      {
        JobProtectionTool.App.Main(new[] { "/delete" });
      }
    }
  }
}
