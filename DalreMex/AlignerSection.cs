namespace DalreMex
{
    /// <summary>
    /// One section of an arch on the slider: whether it is a setup stage, and the fastest tooth movement in it.
    /// </summary>
    public class AlignerSection
    {
        public bool IsSetup { get; set; }

        /// <summary>
        /// Plain holder; IsSetup defaults to false and Speed to 0 until set.
        /// </summary>
        public double Speed { get; set; }
    }
}
