/*
 * Declares the delegate types for form events; value and enabled changes pass ValueChangedArgs
 * with an actor, navigation handlers get their own argument types, and the rest receive plain
 * EventArgs.
 */
using System;

using CustomForms.Core.Constants;

namespace CustomForms.Core.Events
{
    public delegate void BackNavigationHandler(object sender, BackNavigationArgs args);

    public delegate void EnabledChangedHandler(object sender, ValueChangedArgs args);

    public delegate void FastNavigationHandler(object sender, FastNavigationArgs args);

    public delegate void ReadOnlyChangedHandler(object sender, EventArgs args);

    public delegate void ValidatedHandler(object sender, EventArgs args);

    public delegate void ValueChangedHandler(object sender, ValueChangedArgs args);

    public delegate void VisibleChangedHandler(object sender, EventArgs args);
}
