namespace Ralsatra.ApplicationFramework.Foundation.Utility.ContextHelp
{
    /// <summary>
    /// An entry of the help menu that a help context is registered under.
    /// </summary>
    public class HelpMenuEntry
    {
    }
}
