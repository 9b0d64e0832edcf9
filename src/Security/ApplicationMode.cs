namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    /// <summary>
    /// The mode a session runs the application in.
    /// </summary>
    public enum ApplicationMode
    {
        Normal,
        Maintenance,
    }
}
