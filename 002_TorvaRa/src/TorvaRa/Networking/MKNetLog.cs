/*
 * Writes MKNet log messages to the Unity console. Each message is prefixed with the calling type
 * and method, taken from the stack trace, and wrapped in a rich-text color tag. The overloads
 * without a mode use the settings' default log mode. Error is the only level that writes anything,
 * and only when its mode is not None.
 */
using UnityEngine;

namespace TorvaRa.Networking
{
    public static class MKNetLog
    {
        private static string AddSuffix(string logMessage, string color = "darkblue")
        {
            string typeName = "[]";
            string methodName = "[]";

            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();

            //We want to know the callee method from outside MKLog, e.g. our 1st call to add the suffix
            int frameToSkip = Mathf.Min( ( stackTrace.FrameCount - 1) , 2 );

            // Frame 0 is AddSuffix and frame 1 is its caller, so frame 2 is the method that called
            // that caller. On shorter stacks the last frame is used.
            if (frameToSkip >= 0 && stackTrace.FrameCount > frameToSkip)
            {
                methodName = stackTrace.GetFrame(frameToSkip).GetMethod().Name;
                typeName = stackTrace.GetFrame(frameToSkip).GetMethod().DeclaringType.Name;
            }

            // For example, an error from Request.OnRequestComplete becomes
            // "<color=maroon>MKNet.Request.OnRequestComplete: text</color>".
            logMessage = string.Format("<color={2}>MKNet.{0}.{1}: {3}</color>", typeName, methodName, color, logMessage);

            return logMessage;
        }
        public static void Info(string message)
        {
            Info(message, MKNetLogSettings.Instance.DefaultLogMode);
        }

        public static void Info(string message, LoggingMode loggingMode)
        {
        }


        public static void Warning(string message)
        {
            Warning(message, MKNetLogSettings.Instance.DefaultLogMode);
        }

        public static void Warning(string message, LoggingMode loggingMode)
        {
        }


        public static void Error(string message)
        {
            Error(message, MKNetLogSettings.Instance.DefaultLogMode);
        }

        public static void Error(string message, LoggingMode loggingMode)
        {
            if(loggingMode != LoggingMode.None)
                Debug.LogError(AddSuffix(message,"maroon"));
        }
    }
}
