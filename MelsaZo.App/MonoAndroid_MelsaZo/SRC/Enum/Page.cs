namespace MonoAndroid_MelsaZo.SRC.Enum
{
    /// <summary>
    /// The page the app is on.
    /// </summary>
    public enum Page
    {
        主页,
        InitialReady,
        BLEPage,
        MainPage,
        Menu,
        Functional_Test,
        Others,
        LiveData,
        Readiness,
        DTC,
        DTC92,
        Engine,
        Settings,
        Gesture,
        BeforeRun,
        Vehicle_Identification_Number
    }
}
