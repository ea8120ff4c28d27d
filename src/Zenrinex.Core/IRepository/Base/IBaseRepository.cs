/*
 * Generic data-access contract for one entity type. It covers existence checks, id lookups,
 * inserts that return ids, updates, deletes, list, top and page queries taking either an
 * expression or raw where text, raw SQL, a three-table join and date-keyed split-table variants.
 * BaseRepository implements it on SqlSugar, and Db exposes the client for anything else.
 */
using System.Data;
using System.Linq.Expressions;
using SqlSugar;
using Zenrinex.Core.Model.Models;

namespace Zenrinex.Core.IRepository.Base
{
    /// <summary>
    /// 基类仓储
    /// </summary>
    public interface IBaseRepository<TEntity> where TEntity : class, new()
    {
        /// <summary>
        /// The same client instance the methods use, for queries this contract does not cover.
        /// </summary>
        ISqlSugarClient Db { get; }

        Task<bool> AnyAsync(object objId);
        Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression);

        Task<TEntity> QueryById(object objId);
        /// <summary>
        /// With one argument, C# binds the call to the overload above, which never uses the cache;
        /// this overload is chosen only when the bool is passed.
        /// </summary>
        Task<TEntity> QueryById(object objId, bool blnUseCache = false);
        Task<List<TEntity>> QueryByIDs(object[] lstIds);

        /// <summary>
        /// Returns the identity value when the entity has an identity column, and a snowflake id
        /// otherwise.
        /// </summary>
        Task<long> Add(TEntity entity);
        Task<List<long>> Add(List<TEntity> listEntity);

        /// <summary>
        /// lstColumns limits the written columns, lstIgnoreColumns excludes columns, and where adds
        /// raw SQL condition text; null or empty values are skipped.
        /// </summary>
        Task<bool> Update(TEntity entity, List<string> lstColumns = null, List<string> lstIgnoreColumns = null, string where = "");
        Task<bool> Update(List<TEntity> entitys, List<string> lstColumns = null, List<string> lstIgnoreColumns = null, string where = "");
        /// <summary>
        /// Only the dictionary values are used; the keys play no part.
        /// </summary>
        Task<bool> Update(Dictionary<long, TEntity> entitys);
        Task<bool> Update(object operateAnonymousObjects);

        Task<bool> Delete(TEntity entity);
        Task<bool> DeleteById(object id);
        Task<bool> DeleteByIds(object[] ids);
        Task<bool> Delete(Expression<Func<TEntity, bool>> whereExpression);

        Task<List<TEntity>> Query();
        /// <summary>
        /// The string overloads take raw SQL condition text, unlike the Expression overloads.
        /// </summary>
        Task<List<TEntity>> Query(string where);
        Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression);
        Task<List<TResult>> Query<TResult>(Expression<Func<TEntity, TResult>> expression);
        Task<List<TResult>> Query<TResult>(Expression<Func<TEntity, TResult>> expression, Expression<Func<TEntity, bool>> whereExpression, string orderByFileds);
        Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool isAsc = true);
        Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, string orderByFileds);
        Task<List<TEntity>> Query(string where, string orderByFileds);
        Task<List<TEntity>> QuerySql(string sql, SugarParameter[] parameters = null);
        Task<DataTable> QueryTable(string sql, SugarParameter[] parameters = null);
        Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, int top, string orderByFileds);
        Task<List<TEntity>> Query(string where, int top, string orderByFileds);
        /// <summary>
        /// pageIndex is 1-based, matching QueryPage's default.
        /// </summary>
        Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, string orderByFileds);
        Task<List<TEntity>> Query(string where, int pageIndex, int pageSize, string orderByFileds);
        /// <summary>
        /// Also returns the total count of matching rows alongside the page.
        /// </summary>
        Task<PageModel<TEntity>> QueryPage(Expression<Func<TEntity, bool>> whereExpression, int pageIndex = 1, int pageSize = 20, string orderByFileds = null);

        /// <summary>
        /// Joins T, T2 and T3 through the join array, then filters and projects to TResult; T is
        /// the first joined table and need not be TEntity.
        /// </summary>
        Task<List<TResult>> QueryMuch<T, T2, T3, TResult>(
            Expression<Func<T, T2, T3, object[]>> joinExpression,
            Expression<Func<T, T2, T3, TResult>> selectExpression,
            Expression<Func<T, T2, T3, bool>> whereLambda = null) where T : class, new();

        /// <summary>
        /// Split methods route rows into per-date tables, so updates and deletes need the date that
        /// chose the table.
        /// </summary>
        Task<List<long>> AddSplit(TEntity entity);
        Task<bool> UpdateSplit(TEntity entity, DateTime dateTime);
        Task<bool> DeleteSplit(TEntity entity, DateTime dateTime);
        Task<TEntity> QueryByIdSplit(object objId);
        /// <summary>
        /// Searches only the split tables whose dates fall between beginTime and endTime.
        /// </summary>
        Task<PageModel<TEntity>> QueryPageSplit(Expression<Func<TEntity, bool>> whereExpression, DateTime beginTime, DateTime endTime, int pageIndex = 1, int pageSize = 20, string orderByFields = null);
    }
}
