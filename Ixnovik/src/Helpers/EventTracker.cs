/*
 * Sends a named event to App Center Analytics with one "Event Info" field that prefixes the local
 * time, user id and account id. The bare message is added as a Sentry debug breadcrumb.
 */
using System;
using System.Collections.Generic;
using Ixnovik.Databases.Models;
using Microsoft.AppCenter.Analytics;
using Sentry;

namespace Ixnovik.Helpers
{
    public static class EventTracker
    {
        public static void Track(string name, string message)
        {
            // Both AppConfig.User and CurrentAccount must be set, because their GlobalId is read
            // without checks.
            var user = AppConfig.User;
            var account = AppConfig.CurrentAccount;

            var accountInfo = $"AccountId: {account.GlobalId}";
            var userInfo = $"UserId: {user.GlobalId}";
            var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            var eventInfo = $"{time} / {userInfo} / {accountInfo} / {message}";
            var eventData = new Dictionary<string, string>
            {
                { "Event Info", eventInfo }
            };

            Analytics.TrackEvent(name, eventData);
            
            SentrySdk.AddBreadcrumb(message, "debug");
        }
    }
}
