namespace MonoAndroid_MelsaZo.SRC.Enum
{
    /// <summary>
    /// How the app runs: with a controller (Normal) or without one (Demo, values kept in the MelsazoDemo store).
    /// </summary>
    public static class AppAttribute
    {
        public enum RunningMode
        {
            Normal,
            Demo
        }

        public static RunningMode APP_RUNNING_MODE = RunningMode.Normal;

        public static bool IsRunningDemo
        {
            get
            {
                return APP_RUNNING_MODE == RunningMode.Demo;
            }
        }
    }
}
