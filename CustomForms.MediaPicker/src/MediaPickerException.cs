/*
 * Exception with a message and an optional wrapped inner exception, both passed straight to the
 * base Exception.
 */
using System;

namespace CustomForms.MediaPicker
{
    public class MediaPickerException : Exception
    {
        public MediaPickerException(string message) : base(message)
        {
        }

        public MediaPickerException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
