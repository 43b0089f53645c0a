namespace CaldaRel
{
    /// <summary>
    ///  
    /// 通訊類型 paseType = 1 canbus
    /// 
    ///      busType = 1    125K CAN_STD_SPEED
    ///      busType = 2    250K CAN_STD_SPEED
    ///      busType = 3    500K CAN_STD_SPEED
    ///      busType = 4    250K CAN_FD_SPEED
    ///      busType = 5    500K CAN_FD_SPEED
    ///              6      1000k
    /// 
    ///  通訊類型 paseType = 2 kline
    ///      busType = 1   fast tp2.0 
    ///      busType = 2   kwp ( 1281 ) 
    ///      busType =3    obd2
    /// </summary>
    public struct CommType
    {
        public byte phaseType;
        public byte busType;

        public override string ToString()
        {
            return "paseType=\"" + this.phaseType.ToString() + "\" bus type=\"" + this.busType.ToString() + "\" ";
        }
    }
}
