namespace CustomForms.Core.Abstractions
{
    /// <summary>
    /// A point of a signature stroke, kept in the form's temporary data.
    /// </summary>
    public struct Point
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
