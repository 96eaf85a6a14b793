/*
 * Reports an exception to both App Center Crashes and Sentry without rethrowing it.
 */
using Microsoft.AppCenter.Crashes;
using Sentry;
using System;

namespace CustomForms.Core.Helpers
{
    public static class ExceptionTracker
    {
        public static void Track(Exception ex)
        {
            Crashes.TrackError(ex);
            SentrySdk.CaptureException(ex);
        }

    }
}
