/*
 * Carries the page range of a backward navigation, as a start and end index, and whether the back
 * button caused it, which defaults to false.
 */
using System;

namespace CustomForms.Core.Events
{
    public class BackNavigationArgs : EventArgs
    {
        public int EndIndex { get; private set; }

        public int StartIndex { get; private set; }

        public bool WasBackButtonPressed { get; private set; }

        public BackNavigationArgs(int startIndex, int endIndex, bool wasBackButtonPressed = false)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
            WasBackButtonPressed = wasBackButtonPressed;
        }
    }
}
