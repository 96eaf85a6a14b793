/*
 * Holds the text and fraction shown by a progress modal. Setting Progress rebuilds Message as a
 * whole-number percentage, prefixed by the base message given to the constructor.
 */
using System;
using Ixnovik.Localization;

namespace Ixnovik.ViewModels
{
    public class ProgressBarModal : Base
    {
        private string baseMessage;
        /// <summary>
        /// Captured at construction, so later culture changes do not affect the percentage format.
        /// </summary>
        private System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;
        private string message;
        private double progress;
        private bool showProgress;

        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        public double Progress
        {
            get => progress;
            set
            {
                progress = value;
                UpdateMessage();
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool ShowProgress
        {
            get => showProgress;
            set
            {
                showProgress = value;
                OnPropertyChanged(nameof(ShowProgress));
            }
        }

        public ProgressBarModal()
        {
        }

        public ProgressBarModal(string message)
        {
            baseMessage = message;
            UpdateMessage();
        }

        public void UpdateMessage()
        {
            // Example: Progress 0.257 gives 25.7, which "#,0" formats as "26 %"; with base message
            // "Sending" the result is "Sending - 26 %". The parameterless constructor leaves
            // Message null until Progress is set.
            string newMessage = (Progress * 100).ToString($"#,0", currentCulture) + " %";

            if (!string.IsNullOrEmpty(baseMessage))
                newMessage = baseMessage + " - " + newMessage;

            Message = newMessage;
        }
    }
}
