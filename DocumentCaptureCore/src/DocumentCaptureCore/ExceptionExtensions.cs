/*
 * Follows the InnerException chain recursively and returns the innermost exception, or the
 * exception itself when it has no inner one.
 */
using System;

namespace DocumentCaptureCore
{
  public static class ExceptionExtensions
  {
    /// <summary>
    /// 入れ子の例外の内最初に例外を返す
    /// </summary>
    /// <param name="ex">例外</param>
    /// <returns>元の例外</returns>
    public static Exception GetOriginalException(this Exception ex)
    {
      if (ex.InnerException == null)
        return ex;

      return GetOriginalException(ex.InnerException);
    }
  }
}
