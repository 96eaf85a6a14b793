/*
 * Carries the list of page controllers that is passed to handlers along with a fast navigation
 * event.
 */
using System;
using System.Collections.Generic;

namespace CustomForms.Core.Events
{
    public class FastNavigationArgs : EventArgs
    {
        public List<PageController> BeforePages { get; private set; }

        public FastNavigationArgs(List<PageController> beforePages)
        {
            BeforePages = beforePages;
        }
    }
}
