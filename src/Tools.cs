namespace UTILS {
    public static class Tools {
        /// <summary>
        /// Converts a rate in Hz to the period between samples, in whole milliseconds.
        /// </summary>
        /// <param name="sampleRateIn_Hz">samples per second</param>
        /// <returns>the period in milliseconds, e.g. 50 for 20 Hz</returns>
        public static int SampleRateIn_mSec(double sampleRateIn_Hz) {
            return (int)(1000 / sampleRateIn_Hz);
        }
    }
}
