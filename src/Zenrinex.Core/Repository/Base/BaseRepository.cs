/*
 * Implements IBaseRepository over the single SqlSugar client passed to the constructor, so every
 * method shares that client. Each method builds one fluent SqlSugar query and awaits it. Overloads
 * funnel into shared cores: the single Update into the list Update, the dictionary Update into the
 * list Update, and the list Add into the single Add. Optional expressions go through WhereIF, so
 * null means no filter, while the string where overloads pass their text straight on.
 */
using System.Data;
using System.Linq.Expressions;
using SqlSugar;
using Zenrinex.Core.IRepository.Base;
using Zenrinex.Core.Model.Models;

namespace Zenrinex.Core.Repository.Base
{
    /// <summary>
    /// 基类仓储,经 SqlSugar 客户端访问数据库
    /// </summary>
    public class BaseRepository<TEntity>(ISqlSugarClient db) : IBaseRepository<TEntity> where TEntity : class, new()
    {
        public ISqlSugarClient Db => db;

        public async Task<bool> AnyAsync(object objId)
        {
            // In matches on the primary key; the result is true when at least one row has that
            // key.
            return await db.Queryable<TEntity>().In(objId).AnyAsync();
        }

        public async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await db.Queryable<TEntity>().Where(whereExpression).AnyAsync();
        }

        public async Task<TEntity> QueryById(object objId)
        {
            // FirstAsync gives null when no row has the id.
            return await db.Queryable<TEntity>().In(objId).FirstAsync();
        }

        /// <summary>
        /// 根据ID查询,blnUseCache 为 true 时使用 SqlSugar 缓存
        /// </summary>
        public async Task<TEntity> QueryById(object objId, bool blnUseCache = false)
        {
            // WithCacheIF(false) adds nothing, so with the default this matches the one-argument
            // overload; with true, the query uses the cache service configured on the client.
            return await db.Queryable<TEntity>().WithCacheIF(blnUseCache).In(objId).FirstAsync();
        }

        public async Task<List<TEntity>> QueryByIDs(object[] lstIds)
        {
            // Rows come back in database order, not in the order of lstIds.
            return await db.Queryable<TEntity>().In(lstIds).ToListAsync();
        }

        /// <summary>
        /// 新增,返回自增值;主键非自增时返回雪花ID
        /// </summary>
        public async Task<long> Add(TEntity entity)
        {
            var insert = db.Insertable(entity);
            // The check is per entity type. If any column is IsIdentity, the database-generated
            // value is returned; otherwise SqlSugar generates and returns a snowflake id.
            // Ghrs_ParaDetail takes the first branch, and Product and Ghrs_User take the second.
            return db.EntityMaintenance.GetEntityInfo(typeof(TEntity)).Columns.Any(x => x.IsIdentity)
                ? await insert.ExecuteReturnBigIdentityAsync()
                : await insert.ExecuteReturnSnowflakeIdAsync();
        }

        public async Task<List<long>> Add(List<TEntity> listEntity)
        {
            var ids = new List<long>();
            // Inserts one row at a time, so the ids line up with listEntity by index. No
            // transaction is opened here, so a failure partway leaves the earlier rows inserted.
            foreach (var entity in listEntity)
            {
                ids.Add(await Add(entity));
            }
            return ids;
        }

        public async Task<bool> Update(TEntity entity, List<string> lstColumns = null, List<string> lstIgnoreColumns = null, string where = "")
        {
            // Wraps the single entity in a list so both paths share the column and where handling.
            return await Update(new List<TEntity> { entity }, lstColumns, lstIgnoreColumns, where);
        }

        public async Task<bool> Update(List<TEntity> entitys, List<string> lstColumns = null, List<string> lstIgnoreColumns = null, string where = "")
        {
            var update = db.Updateable(entitys);
            if (lstIgnoreColumns != null && lstIgnoreColumns.Count > 0)
            {
                // Ignored columns are applied before the update-column list, and null or empty
                // lists are skipped, so by default every column is written.
                update = update.IgnoreColumns(lstIgnoreColumns.ToArray());
            }
            if (lstColumns != null && lstColumns.Count > 0)
            {
                update = update.UpdateColumns(lstColumns.ToArray());
            }
            if (!string.IsNullOrEmpty(where))
            {
                // Raw SQL condition text added to the update; an empty string adds nothing.
                update = update.Where(where);
            }
            // True only when at least one row changed.
            return await update.ExecuteCommandHasChangeAsync();
        }

        public async Task<bool> Update(Dictionary<long, TEntity> entitys)
        {
            // The keys are discarded, and rows are matched by the entities' own primary keys.
            return await Update(entitys.Values.ToList());
        }

        public async Task<bool> Update(object operateAnonymousObjects)
        {
            return await db.Updateable<TEntity>(operateAnonymousObjects).ExecuteCommandHasChangeAsync();
        }

        public async Task<bool> Delete(TEntity entity)
        {
            // Deletes the row whose primary key equals the entity's key value.
            return await db.Deleteable(entity).ExecuteCommandHasChangeAsync();
        }

        public async Task<bool> DeleteById(object id)
        {
            return await db.Deleteable<TEntity>().In(id).ExecuteCommandHasChangeAsync();
        }

        public async Task<bool> DeleteByIds(object[] ids)
        {
            return await db.Deleteable<TEntity>().In(ids).ExecuteCommandHasChangeAsync();
        }

        public async Task<bool> Delete(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await db.Deleteable<TEntity>().Where(whereExpression).ExecuteCommandHasChangeAsync();
        }

        public async Task<List<TEntity>> Query()
        {
            return await db.Queryable<TEntity>().ToListAsync();
        }

        public async Task<List<TEntity>> Query(string where)
        {
            // The where text reaches SqlSugar as given.
            return await db.Queryable<TEntity>().Where(where).ToListAsync();
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression)
        {
            // A null expression skips the filter, so every row is returned.
            return await db.Queryable<TEntity>().WhereIF(whereExpression != null, whereExpression).ToListAsync();
        }

        public async Task<List<TResult>> Query<TResult>(Expression<Func<TEntity, TResult>> expression)
        {
            return await db.Queryable<TEntity>().Select(expression).ToListAsync();
        }

        public async Task<List<TResult>> Query<TResult>(Expression<Func<TEntity, TResult>> expression, Expression<Func<TEntity, bool>> whereExpression, string orderByFileds)
        {
            // OrderBy comes before the filter in the chain, but the SQL is built at execution, so
            // WHERE still precedes ORDER BY. orderByFileds is raw text such as 'Code desc'.
            return await db.Queryable<TEntity>().OrderBy(orderByFileds).WhereIF(whereExpression != null, whereExpression).Select(expression).ToListAsync();
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool isAsc = true)
        {
            // isAsc false sorts descending.
            return await db.Queryable<TEntity>().OrderBy(orderByExpression, isAsc ? OrderByType.Asc : OrderByType.Desc).WhereIF(whereExpression != null, whereExpression).ToListAsync();
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, string orderByFileds)
        {
            return await db.Queryable<TEntity>().OrderBy(orderByFileds).WhereIF(whereExpression != null, whereExpression).ToListAsync();
        }

        public async Task<List<TEntity>> Query(string where, string orderByFileds)
        {
            return await db.Queryable<TEntity>().OrderBy(orderByFileds).Where(where).ToListAsync();
        }

        public async Task<List<TEntity>> QuerySql(string sql, SugarParameter[] parameters = null)
        {
            // Maps result columns onto TEntity properties by name; parameters may be null for
            // plain SQL.
            return await db.Ado.SqlQueryAsync<TEntity>(sql, parameters);
        }

        public async Task<DataTable> QueryTable(string sql, SugarParameter[] parameters = null)
        {
            // Returns an untyped DataTable, the shape that NPOIHelper.ExportExcel takes.
            return await db.Ado.GetDataTableAsync(sql, parameters);
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, int top, string orderByFileds)
        {
            // Take caps the filtered, ordered rows at top.
            return await db.Queryable<TEntity>().OrderBy(orderByFileds).WhereIF(whereExpression != null, whereExpression).Take(top).ToListAsync();
        }

        public async Task<List<TEntity>> Query(string where, int top, string orderByFileds)
        {
            return await db.Queryable<TEntity>().OrderBy(orderByFileds).Where(where).Take(top).ToListAsync();
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, string orderByFileds)
        {
            // pageIndex starts at 1, so pageIndex 2 with pageSize 10 returns rows 11-20 of the
            // ordered set.
            return await db.Queryable<TEntity>().OrderBy(orderByFileds).WhereIF(whereExpression != null, whereExpression).ToPageListAsync(pageIndex, pageSize);
        }

        public async Task<List<TEntity>> Query(string where, int pageIndex, int pageSize, string orderByFileds)
        {
            return await db.Queryable<TEntity>().OrderBy(orderByFileds).Where(where).ToPageListAsync(pageIndex, pageSize);
        }

        public async Task<PageModel<TEntity>> QueryPage(Expression<Func<TEntity, bool>> whereExpression, int pageIndex = 1, int pageSize = 20, string orderByFileds = null)
        {
            RefAsync<int> totalCount = 0;
            // RefAsync lets the async call fill totalCount with all matching rows. With pageIndex
            // 3, pageSize 20 and 45 matches, the list holds rows 41-45 and the count is 45.
            var list = await db.Queryable<TEntity>().OrderBy(orderByFileds).WhereIF(whereExpression != null, whereExpression).ToPageListAsync(pageIndex, pageSize, totalCount);
            // RefAsync<int> converts to int here, so PageModel gets the filled count.
            return new PageModel<TEntity>(pageIndex, totalCount, pageSize, list);
        }

        /// <summary>
        /// 三表联查
        /// </summary>
        public async Task<List<TResult>> QueryMuch<T, T2, T3, TResult>(
            Expression<Func<T, T2, T3, object[]>> joinExpression,
            Expression<Func<T, T2, T3, TResult>> selectExpression,
            Expression<Func<T, T2, T3, bool>> whereLambda = null) where T : class, new()
        {
            // The join array pairs a join type with a condition for each added table, e.g. new
            // object[] { JoinType.Left, a.Id == b.AId, JoinType.Left, b.Id == c.BId }.
            return await db.Queryable(joinExpression).WhereIF(whereLambda != null, whereLambda).Select(selectExpression).ToListAsync();
        }

        /// <summary>
        /// 插入分表(行日期所在的表,不存在时建立),返回雪花ID
        /// </summary>
        public async Task<List<long>> AddSplit(TEntity entity)
        {
            // Returns a list even for a single entity.
            return await db.Insertable(entity).SplitTable().ExecuteReturnSnowflakeIdListAsync();
        }

        public async Task<bool> UpdateSplit(TEntity entity, DateTime dateTime)
        {
            // AS points the update at the table for dateTime, so the date must fall in the period
            // the row was stored under.
            return await db.Updateable(entity).AS(db.SplitHelper<TEntity>().GetTableName(dateTime)).ExecuteCommandHasChangeAsync();
        }

        public async Task<bool> DeleteSplit(TEntity entity, DateTime dateTime)
        {
            // The same date rule applies as in UpdateSplit; a date from another period targets a
            // different table.
            return await db.Deleteable(entity).AS(db.SplitHelper<TEntity>().GetTableName(dateTime)).ExecuteCommandHasChangeAsync();
        }

        /// <summary>
        /// 在实体的所有分表中按ID查询
        /// </summary>
        public async Task<TEntity> QueryByIdSplit(object objId)
        {
            // MinValue to MaxValue spans every split table, so the lookup searches all of them.
            return await db.Queryable<TEntity>().SplitTable(DateTime.MinValue, DateTime.MaxValue).In(objId).FirstAsync();
        }

        public async Task<PageModel<TEntity>> QueryPageSplit(Expression<Func<TEntity, bool>> whereExpression, DateTime beginTime, DateTime endTime, int pageIndex = 1, int pageSize = 20, string orderByFields = null)
        {
            RefAsync<int> totalCount = 0;
            // Only split tables whose period lies between beginTime and endTime are queried;
            // paging and the total count work as in QueryPage.
            var list = await db.Queryable<TEntity>().SplitTable(beginTime, endTime).OrderBy(orderByFields).WhereIF(whereExpression != null, whereExpression).ToPageListAsync(pageIndex, pageSize, totalCount);
            return new PageModel<TEntity>(pageIndex, totalCount, pageSize, list);
        }
    }
}
