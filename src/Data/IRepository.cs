namespace Ralsatra.ApplicationFramework.Foundation.Data
{
    /// <summary>
    /// Marker of a repository.
    /// </summary>
    public interface IRepository
    {
    }

    /// <summary>
    /// Marker of a repository of one entity type.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    public interface IRepository<TEntity> : IRepository
    {
    }
}
