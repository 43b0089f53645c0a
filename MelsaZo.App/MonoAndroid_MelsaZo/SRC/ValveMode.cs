namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Valve control value sent by CommunicationModel (StartActValveControl); 0 sends nothing.
    /// </summary>
    public enum ValveMode
    {
    }
}
