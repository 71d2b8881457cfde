/*
 * Configures NLog for the whole process and hands out per-file loggers. The constructor replaces
 * LogManager.Configuration with a console target and a file target, both taking Trace and above
 * from every logger. GetLog then builds an NLogLogger named after the caller's source file.
 */
using System;
using System.Runtime.CompilerServices;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;
using Environment = System.Environment;

using NLog;
using NLog.Config;
using NLog.Targets;

[assembly: Xamarin.Forms.Dependency(typeof(NLogManager))]
namespace Dravoto.SelteNor.Droid.Platform
{
    public class NLogManager : ILogManager
    {
        

        public NLogManager()
        {
            var config = new LoggingConfiguration();

        // Step 2. Create targets and add them to the configuration 
            var consoleTarget = new ConsoleTarget();
            config.AddTarget("console", consoleTarget);

        // Step 3. Set target properties 
            var consoleRule = new LoggingRule("*", LogLevel.Trace, consoleTarget);
            config.LoggingRules.Add(consoleRule);

            // The yyMMdd name is fixed at construction, so logging keeps going to the start day's
            // file after midnight. The file sits in Logs under the app-specific external files
            // directory.
            string filename = DateTime.Now.ToString("yyMMdd") + ".log";
            FileHelper folderHelper = new FileHelper();
            string path = folderHelper.GetLocalFilePath(filename,"Logs","");
            FileTarget fileTarget = new FileTarget();
            fileTarget.FileName = path;

            config.AddTarget("file", fileTarget);

        // Step 3. Set target properties 
            var logrule = new LoggingRule("*", LogLevel.Trace, fileTarget);
            config.LoggingRules.Add(logrule);

        // Step 4. Activate the configuration
            LogManager.Configuration = config;
        }

        public INLogLogger GetLog([CallerFilePath] string callerFilePath = "")
        {

            // CallerFilePath holds the caller's source path as compiled, so
            // .../Platform/FileHelper.cs becomes the logger name FileHelper.cs. A path that uses
            // only backslashes is kept whole.
            string filename = callerFilePath;

            if (filename.Contains("/"))
            {
                filename = filename.Substring(filename.LastIndexOf("/",StringComparison.CurrentCultureIgnoreCase)+1);
            }
            return new NLogLogger(LogManager.GetLogger(filename));
            
        }
    }
}
