/*
 * Reports each exception to App Center Crashes and to Sentry, attaching crashData as the
 * "crashData" context even when it is null.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Sentry;

namespace Ixnovik.Helpers
{
    public static class ExceptionTracker
    {
        public static void Track(Exception ex, Dictionary<string, string> crashData = null)
        {
            Crashes.TrackError(ex, crashData);
            SentrySdk.CaptureException(ex, scope => scope.Contexts["crashData"] = crashData);
        }
    }
}
