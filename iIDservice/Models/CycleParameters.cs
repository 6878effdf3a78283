namespace iIDservice.Models
{
    /// <summary>
    /// Defaults of 10 tries at 1000 ms apply when left unset.
    /// </summary>
    public class CycleParameters
    {
        /// <summary>
        /// Gets or sets the interval ms.
        /// </summary>
        public int IntervalMs { get; set; } = 1000;
        /// <summary>
        /// Gets or sets the number tries.
        /// </summary>
        public int NumTries { get; set; } = 10;
    }
}
