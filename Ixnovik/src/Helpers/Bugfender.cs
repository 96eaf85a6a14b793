/*
 * Forwards debug and info log lines, with or without a tag, to the IBugfender implementation.
 * DependencyService resolves that implementation anew on every call. Any exception from resolving
 * or logging is caught and written to the console instead of reaching the caller.
 */
using System;
using Xamarin.Forms;

namespace Ixnovik.Helpers
{
    public static class Bugfender
    {
        /// <summary>
        /// This async void method has no await, so it runs synchronously and cannot be awaited.
        /// </summary>
        public async static void Debug(string message)
        {
            try
            {
                // If no implementation is registered, Get returns null, and the resulting
                // NullReferenceException lands in the catch below.
                DependencyService.Get<IBugfender>().Debug(message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Something went wrong with Bugfender", e);
            }
        }

        public async static void Debug(string tag, string message)
        {
            try
            {
                DependencyService.Get<IBugfender>().Debug(tag, message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Something went wrong with Bugfender", e);
            }
        }

        public async static void Info(string message)
        {
            try
            {
                DependencyService.Get<IBugfender>().Info(message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Something went wrong with Bugfender", e);
            }
        }

        public async static void Info(string tag, string message)
        {
            try
            {
                DependencyService.Get<IBugfender>().Info(tag, message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Something went wrong with Bugfender", e);
            }
        }
    }
}
