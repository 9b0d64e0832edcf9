using System;
using System.Resources;

namespace Ralsatra.ApplicationFramework.Internationalization
{
    /// <summary>
    /// Identifies one localized text: the resource manager that holds it, its resource name and
    /// its message id.
    /// </summary>
    [Serializable]
    public class MessageKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageKey"/> class.
        /// </summary>
        /// <param name="resourceManager">The resource manager holding the text.</param>
        /// <param name="name">The resource name of the text.</param>
        /// <param name="id">The message id.</param>
        public MessageKey(ResourceManager resourceManager, string name, int id)
        {
            this.ResourceManager = resourceManager;
            this.Name = name;
            this.Id = id;
        }

        /// <summary>
        /// Gets the resource manager holding the text.
        /// </summary>
        public ResourceManager ResourceManager { get; private set; }

        /// <summary>
        /// Gets the resource name of the text.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the message id.
        /// </summary>
        public int Id { get; private set; }
    }
}
