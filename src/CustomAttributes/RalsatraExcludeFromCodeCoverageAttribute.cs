using System;
using System.Diagnostics.CodeAnalysis;

namespace Ralsatra.ApplicationFramework.Foundation.CustomAttributes
{
    /// <summary>
    /// Ralsatra attribute that can mark types or methods as excluded from Code Coverage. Using this attribute 
    /// requires 
    /// - to specify a justification of exclusion
    /// - to specify the approver & approval date  
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor
       | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event,
       Inherited = false,
       AllowMultiple = false)]
    public sealed class RalsatraExcludeFromCodeCoverageAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="justification">Justification of exclusion</param>
        public RalsatraExcludeFromCodeCoverageAttribute(String justification)
        {
            // The justification is fixed at construction. The approver and approval date are
            // optional named properties that default to empty strings rather than null. The
            // attribute is not inherited, so each derived type or override must carry its own.
            this.Justification = justification;
            this.ApprovedBy = string.Empty;
            this.ApprovedOn = string.Empty;
        }


        /// <summary>
        /// Justification
        /// </summary>
        public string Justification {get; private set;} 
        

        /// <summary>
        /// Name of person who approved exclusion from coverage
        /// </summary>
        public String ApprovedBy { get; set; }
        

        /// <summary>
        /// Date of approval 
        /// </summary>
        public string ApprovedOn {get; set;}
        
    }
}
