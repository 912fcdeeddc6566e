namespace Core.NeuralControl.Structures
{
    /// <summary>
    /// A progress report; unlike the other event args here, it does not derive from EventArgs.
    /// </summary>
    public class AnalyzedOneEventArgs
    {

        /// <summary>
        /// Current Count
        /// </summary>
        public int Current { get; set; }

        /// <summary>
        /// Count of all
        /// </summary>
        public int TotalCount { get; set; }
    }
}
