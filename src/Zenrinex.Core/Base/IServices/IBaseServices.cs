/*
 * Empty generic interface with no members, only four type parameters and a class constraint.
 */
namespace Zenrinex.Core.Base.IServices
{
    public interface IBaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> where TEntity : class
    {
    }
}
