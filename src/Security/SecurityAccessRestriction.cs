namespace Ralsatra.ApplicationFramework.Security
{
    /// <summary>
    /// Names of the permissions that restrict access to application functions.
    /// </summary>
    public static class SecurityAccessRestriction
    {
        /// <summary>
        /// Adding, editing and deleting sample entities.
        /// </summary>
        public const string SampleEntityAddEditDelete = "SampleEntityAddEditDelete";

        /// <summary>
        /// Adding, editing and deleting assay entities.
        /// </summary>
        public const string AssayEntityAddEditDelete = "AssayEntityAddEditDelete";
    }
}
