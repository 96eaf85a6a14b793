/*
 * Ends the app at once by killing the Android process with its own id.
 */
using Ixnovik.Helpers;


namespace Ixnovik.Droid
{
    public class Process : IProcess
    {
        public void Terminate()
        {
            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        }
    }
}
