using CustomForms.Core.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CustomForms.Core.Fields
{
    public partial class TimerField : CustomField
    {
        public const string STARTED_AT = "started-at";
        public const string TIMER = "timer";
        public const string STOPPED = "stopped";
 
        private TimeSpan timer;
        private bool stopped;

        public string LabelFormat { get; private set; }
        public int Interval { get; private set; }
        public DateTime? InitialTime { get; private set; }
        public new JObject Value => base.Value as JObject;

        private CancellationTokenSource cancelationToken = new CancellationTokenSource();

        public TimerField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            Interval = fieldDefinition.Value<int>("interval");
            LabelFormat = fieldDefinition.Value<string>("label-format");
            InitialTime = fieldDefinition.Value<DateTime?>("initial-time");
            
            // A null Value means no stored state, so the timer starts now from zero. In both
            // branches the "initial-time" setting is replaced.
            if (Value == null)
            {
                InitialTime = DateTime.Now;
                UpdateValue(new JObject(), Events.Actor.Automatic);
            }
            else
            {
                // A running timer recomputes elapsed time from the stored start, so time spent
                // while the form was closed counts. A stopped timer takes only the TimeOfDay part
                // of the stored "timer" date.
                InitialTime = Value.Value<DateTime>(STARTED_AT);

                stopped = Value.Value<bool>(STOPPED);
                if (!stopped)
                    timer = (DateTime.Now - InitialTime).Value;
                else
                    timer = Value.Value<DateTime>(TIMER).TimeOfDay;

            }
            SetValue();
            // LabelFormat is a composite format that receives the elapsed TimeSpan as {0}.
            Label = string.Format(LabelFormat, timer);
            if (!stopped)
                StartTimer(new WeakReference<TimerField>(this), cancelationToken.Token);
        }

        /// <summary>
        /// Cancels the tick loop when the object is finalized.
        /// </summary>
        ~TimerField()
        {
            cancelationToken?.Cancel();
        }

        /// <summary>
        /// Each tick adds exactly Interval milliseconds instead of reading the clock, so scheduling
        /// delays are not counted. The loop holds the field only weakly while it waits, so a field
        /// that nothing else holds is finalized, which cancels the loop.
        /// </summary>
        private static async void StartTimer(WeakReference<TimerField> reference, CancellationToken token)
        {
            TimerField field = null;
            while (!token.IsCancellationRequested && reference.TryGetTarget(out field))
            {
                var interval = field.Interval;
                field = null;
                try
                {
                    // On cancellation the catch falls through, so one more Interval is added
                    // before the loop condition ends it.
                    await Task.Delay(interval, token);
                }
                catch (TaskCanceledException ex)
                {
                    ExceptionTracker.Track(ex);
                }
                if (!reference.TryGetTarget(out field)) return;
                field.UpdateTimer();
                field.Label = string.Format(field.LabelFormat, field.timer);
            }
            // Persists the final elapsed time once ticking ends.
            field?.SetValue();
        }

        /// <summary>
        /// The token source is never recreated, so ticking cannot restart on this instance. Without
        /// manually=true the stored state stays "not stopped", and a reload resumes from the start
        /// time.
        /// </summary>
        public void StopTimer(bool manually = false)
        {
            cancelationToken.Cancel();
            stopped = manually;
            SetValue();
        }
        
        private void UpdateTimer()
        {
            timer += TimeSpan.FromMilliseconds(Interval);
            SetValue();
        }

        /// <summary>
        /// Writes the start, the stopped flag and the elapsed time (as the time of day of "timer")
        /// into the value, and reports it so that the page stores it.
        /// </summary>
        private void SetValue()
        {
            Value[STARTED_AT] = InitialTime;
            Value[STOPPED] = stopped;
            Value[TIMER] = DateTime.MinValue + timer;
            UpdateValue(Value, Events.Actor.Automatic);
        }
    }
}
