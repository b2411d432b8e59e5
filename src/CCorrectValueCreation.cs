namespace PrinterCalibration
{
    /// <summary>
    /// Values of the correction-value creation and verification steps that the controller and the
    /// Operation screen exchange.
    /// </summary>
    public class CCorrectValueCreation
    {
        /// <summary>
        /// Verify の判定結果：0 = 不合格(NG)、1 = 警告範囲内、2 = 検証範囲内
        /// </summary>
        public enum VerifyResultType
        {
            Error = 0,
            LooseTolerance = 0,
            PassVerification = 1,
            OK = 2,
        }

        /// <summary>
        /// 反映設定（/RFL=）：しない(0)、オフライン(1)、オンライン(2)
        /// </summary>
        public enum ReflectType
        {
            NoRefrect = 0,
            OfflineReflect = 1,
            OnlineReflect = 2,
        }
    }
}
