/*
 * Holds the bindable state of a simple popup: its size, message text, and a progress value with a
 * flag to show it. Every setter stores the value and raises a change notice under the property's
 * name as a literal string, so renaming a property needs that string changed too.
 */
using System;
using Ixnovik.Databases.Models;

namespace Ixnovik.ViewModels
{
    public class GenericPopup : Base
    {
        /// <summary>
        /// Width and height both start at 300 until a caller sets them.
        /// </summary>
        private int height = 300;
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                OnPropertyChanged("Height");
            }
        }
        private int width = 300;
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                OnPropertyChanged("Width");
            }
        }

        private string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        private double progress;
        public double Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        private bool showProgress;
        public bool ShowProgress
        {
            get
            {
                return showProgress;
            }
            set
            {
                showProgress = value;
                OnPropertyChanged("ShowProgress");
            }
        }

        public GenericPopup()
        {

        }

        /// <summary>
        /// Sets the message through its property, so a change notice is raised for it.
        /// </summary>
        public GenericPopup(string message)
        {
            Message = message;
        }
    }
}
