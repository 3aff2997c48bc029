/*
 * Holds a current version and a minimum version as doubles.
 */
namespace DalreMex.Models
{
    public class UpdateMinRequirements
    {
        public double CurrentVersion { get; set; }
        public double MinVersion { get; set; }
    }
}
