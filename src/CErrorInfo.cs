namespace PrinterCalibration
{
    /// <summary>
    /// Result codes of the colorimeter calls.
    /// </summary>
    public class CErrorInfo
    {
        /// <summary>成功</summary>
        public const int OK = 0;
    }
}
