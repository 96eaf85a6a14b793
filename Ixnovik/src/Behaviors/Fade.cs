/*
 * Animates a view in or out by moving its HeightRequest between zero and the height it had at its
 * first size change, while fading its opacity. The behavior copies the view's binding context so
 * IsFading can be bound. Every change to IsFading, whether from code or from a binding, reaches
 * Animate on the main thread. Animate waits briefly for the first height to be recorded before it
 * reads it.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace Ixnovik.Behaviors
{
    public class Fade : Behavior<Xamarin.Forms.View>
    {
        /// <summary>
        /// Null is the default and OnFade ignores null, so only a real true or false starts an
        /// animation.
        /// </summary>
        public static readonly BindableProperty IsFadingProperty =
           BindableProperty.Create(nameof(IsFading),
               typeof(bool?),
               typeof(View),
               null,
               BindingMode.TwoWay,
               propertyChanged: OnFade);

        public View View { get; private set; }

        public bool? IsFading
        {
            get => (bool?)GetValue(IsFadingProperty);
            set
            {
                SetValue(IsFadingProperty, value);
                Animate();
            }
        }

        public double? InitialHeight { get; private set; }

        ManualResetEvent signal = new ManualResetEvent(false);

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            View = bindable;

            View.BindingContextChanged += OnBindingContextChanged;

            View.SizeChanged += GetHeight;
        }
        protected override void OnDetachingFrom(View bindable)
        {
            View.BindingContextChanged -= OnBindingContextChanged;

            View.SizeChanged -= GetHeight;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// Runs once, because it unsubscribes itself. Later resizes, including those caused by the
        /// animation, never overwrite the recorded height. It also releases Animate's wait.
        /// </summary>
        private void GetHeight(object sender, EventArgs args)
        {
            InitialHeight = View.Height;
            View.SizeChanged -= GetHeight;
            signal.Set();
        }
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
            BindingContext = View.BindingContext;
        }
        private void Animate()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                signal.WaitOne(TimeSpan.FromMilliseconds(10));


                Action<double> callback = input =>
                {
                    View.HeightRequest = input;

                    // Exactly zero hides the view, which is where the fade-out ends; any other
                    // height keeps it visible.
                    if (input.Equals(0))
                    {
                        View.IsVisible = false;
                    }
                    else
                    {
                        View.IsVisible = true;
                    }
                };

                if (IsFading.Value)
                {
                    View.Animate("invis", callback, 0, Convert.ToDouble(InitialHeight), 16, 250);
                    View.FadeTo(1, 250, Easing.Linear);
                }
                else
                {
                    View.IsVisible = true;
                    View.Animate("invis", callback, Convert.ToDouble(InitialHeight), 0, 16, 250);
                    View.FadeTo(0, 250, Easing.Linear);
                }
            });
        }

        public static void OnFade(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is bool fading)
                (bindable as Fade).IsFading = fading;
        }
    }
}
