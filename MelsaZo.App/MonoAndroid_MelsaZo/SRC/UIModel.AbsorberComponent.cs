namespace MonoAndroid_MelsaZo.SRC
{
    public partial class UIModel
    {
        /// <summary>
        /// Which part of an absorber the setting screen sets (the value of SettingAbsorberComponent).
        /// </summary>
        public static class AbsorberComponent
        {
            public const int Extend = 0;
            public const int Compress = 1;
        }
    }
}
