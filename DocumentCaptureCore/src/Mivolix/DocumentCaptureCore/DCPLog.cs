/*
 * Wraps one log4net logger with formatted, level-specific write methods and an on/off switch. The
 * static constructor records the logger's configured level and then applies the enable setting
 * from DCPLogSetting. EnableLog later restores that recorded level or sets Off. Each write method
 * checks the level before formatting, so disabled levels skip string.Format.
 */
using System.Reflection;
using System;


namespace Mivolix.DocumentCaptureCore
{
    /*
     * エラーのログ出力方法
     * 
     * try{ . . .
     *   }catch(Exception exception)
     *   {
     *       DCPLog.Error(exception);//これでログが出力されます。
     *   }
     */


    public static class DCPLog
    {
        /// <summary>
        /// ロガー。プロパティにしとかないと、TWAINにおいてリロード時にエラーとなってしまう。
        /// </summary>
        public static log4net.ILog Logger{get; private set;} = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ロガーの初期レベルを記憶するための変数
        /// </summary>
        public static log4net.Core.Level OriginalLogLevel{get; private set;}

        static DCPLog()
        {
            // Must be captured before EnableLog so that enabling restores the configured level
            // rather than Off.
            OriginalLogLevel = ((log4net.Repository.Hierarchy.Logger)Logger.Logger).Level;
            EnableLog(DCPLogSetting.Instance.IsEnableLog);
        }


        /// <summary>
        /// ログの出力
        /// </summary>
        /// <param name="isEnable">True: 有効</param>
        public static void EnableLog(bool isEnable)
        {            
            log4net.Repository.Hierarchy.Logger log = ((log4net.Repository.Hierarchy.Logger)Logger.Logger);
            if(isEnable )
            {
                // A null original level makes the logger inherit its level from its ancestors in
                // log4net's hierarchy.
                log.Level = OriginalLogLevel;
            }
            else
            {
                log.Level = log4net.Core.Level.Off;
            }
        }

        /// <summary>
        /// ログの出力先ディレクトリ
        /// </summary>
        public static string LogDirectory
        {
            get
            {
                //現状はアペンダーを１つしか使っていないので、最初のだけ取得。
                log4net.Appender.IAppender[] appenders=Logger.Logger.Repository.GetAppenders();
                // Only the first appender is inspected; if it is not a file appender or has no
                // file path, the empty string is returned.
                if (appenders.Length > 0)
                {
                    var fileAppender = appenders[0] as log4net.Appender.FileAppender;
                    if (fileAppender != null)
                    {
                        string filePath = fileAppender.File;
                        if(!string.IsNullOrEmpty(filePath))
                        {
                            return System.IO.Path.GetDirectoryName(filePath);
                        }
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// ログのシャットダウン
        /// </summary>
        public static void ShutdownLog()
        {
            // Shuts down the whole repository, closing every appender in it, not only this
            // logger's.
            Logger.Logger.Repository.Shutdown();//こうしないと、ログファイルにロックがかかったまま残り、次回アプリ起動時に出力できない。
        }

        public static void Info(string format, params object[] args)
        {
            var level = log4net.Core.Level.Info;
            if (Logger.Logger.IsEnabledFor(level))
            {
                // Formatting happens only for enabled levels; placeholders in format must match
                // args or string.Format throws FormatException.
                string log = string.Format(format, args);
                Logger.Logger.Log(typeof(DCPLog), level, log, null);
            }
        }
        public static void Debug(string format, params object[] args)
        {
            var level = log4net.Core.Level.Debug;
            if (Logger.Logger.IsEnabledFor(level))
            {
                string log = string.Format(format, args);
                Logger.Logger.Log(typeof(DCPLog), level, log, null);
            }
        }
        public static void Error(string format, params object[] args)
        {
            var level = log4net.Core.Level.Error;
            if (Logger.Logger.IsEnabledFor(level))
            {
                string log = string.Format(format, args);
                Logger.Logger.Log(typeof(DCPLog), level, log, null);
            }
        }
        public static void Warn(string format, params object[] args)
        {
            var level = log4net.Core.Level.Warn;
            if (Logger.Logger.IsEnabledFor(level))
            {
                string log = string.Format(format, args);
                Logger.Logger.Log(typeof(DCPLog), level, log, null);
            }
        }

        public static void Error(Exception e)
        {
            // 異常系で例外が発生してContinueする機能に対して
            // -> System.AggregateExceptionにWrapして上に上げるようにした
            // ここで通常のExceptionになぎ倒す
            Exception eToOut = e;
            // An AggregateException's InnerException is its first inner exception, so an aggregate
            // of two failures logs only the first one's message and stack trace.
            if (e is System.AggregateException)
            {
                eToOut = e.InnerException;
            }

            var level = log4net.Core.Level.Error;
            if (Logger.Logger.IsEnabledFor(level))
            {
                // Message and stack trace are formatted into the text, and null is passed as the
                // exception so log4net does not render it a second time.
                string log = string.Format("{0} at {1}", eToOut.Message, eToOut.StackTrace);
                Logger.Logger.Log(typeof(DCPLog), level, log, null);
            }
        }



    }
}
