namespace Galtevik
{
    public partial class MainPage
    {
        /// <summary>
        /// The name under which page script reaches this control's [ScriptableMember] methods.
        /// </summary>
        private const string s_scripterRegisterKey = "Galtevik";

        /// <summary>
        /// The text of the preview card that the viral top button opens.
        /// </summary>
        private const string HelpFileMenuName = "Help";
    }
}
