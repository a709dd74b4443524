namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    /// <summary>
    /// Representation of the different ways to store strings in elements list structures.
    /// </summary>
    internal enum StringCode
    {
        /// <summary>
        /// The numbers are set explicitly because they are matched against coded values, so
        /// reordering or renumbering breaks decoding.
        /// </summary>
        SC_UTF16 = 0,
        SC_ISO = 1,
        SC_UTF8 = 2,
        SC_RDS = 3,
        SC_DAB_0001 = 4,
        SC_DAB_0010 = 5,
        SC_DAB_0011 = 6,
        SC_SHIFT_JIS = 7
    }
}
