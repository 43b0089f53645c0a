namespace MonoAndroid_MelsaZo.SRC
{
    public partial class UIModel
    {
        /// <summary>
        /// Set by StateMachine when the UI model drives the screens.
        /// </summary>
        public bool IsUIMode;
    }
}
