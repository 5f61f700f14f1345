namespace Heijden.DNS
{
    /// <summary>
    /// Base class for all Resource Records
    /// </summary>
    public abstract class Record
    {
        public RR RR;
        /// <summary>
        /// Each subclass constructor reads its own data from a RecordReader.
        /// </summary>
        protected Record()
        {
        }
    }
}
