/*
 * Generic service base over an IBaseRepository for TEntity, converting between the entity and its
 * DTO types with AgileMapper. Most methods pass straight to BaseDal. A few run raw SQL through the
 * repository's SqlSugar client: QueryById adds localized creator and updater text, and QueryForm
 * assembles a whole form-page payload. That payload holds the record, toolbar, column layout, page
 * settings and localized messages, with the messages cached per language in _caching. Db and
 * LangId are read fresh on every access, so they follow the repository and the current user.
 */
using AgileObjects.AgileMapper;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SqlSugar;
using SqlSugar.Extensions;
using System.Data;
using System.Linq.Expressions;
using Zenrinex.Core.Base.IServices;
using Zenrinex.Core.Caches;
using Zenrinex.Core.DB.Dapper.Extensions;
using Zenrinex.Core.IRepository.Base;
using Zenrinex.Core.Repository.Base;
using Zenrinex.Core.Model;
using Zenrinex.Core.Model.Entity;
using Zenrinex.Core.UserManager;
using System.Dynamic;

namespace Zenrinex.Core.Services.BASE
{
    /// <summary>
    /// 业务逻辑代码父类
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public partial class BaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> : IBaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> where TEntity : class, new()
    {
        /// <summary>
        /// Must be set before any method runs. Db and every delegating method go through it.
        /// </summary>
        public IBaseRepository<TEntity> BaseDal { get; set; }
        /// <summary>
        /// Only QueryForm uses this, to cache localized message lists.
        /// </summary>
        public ICaching _caching;
        public ISqlSugarClient Db { get { return BaseDal.Db; } }
        /// <summary>
        /// Read from the current user on each access. QueryById falls back to 1 when it is null.
        /// </summary>
        public int? LangId { get { return App.User.GetLangId(); } }

        /// <summary>
        /// Both arguments are optional. A service built without a repository throws
        /// NullReferenceException on first use of BaseDal or Db.
        /// </summary>
        public BaseServices(IBaseRepository<TEntity> BaseDal = null, ICaching caching = null)
        {
            this.BaseDal = BaseDal;
            _caching = caching;
        }


        #region DB API

        public async Task<bool> AnyAsync(object objId)
        {
            return await BaseDal.AnyAsync(objId);
        }

        public async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await BaseDal.AnyAsync(whereExpression);
        }

        public virtual async Task<TEntityDto> QueryById(object objId)
        {
            // The table name and primary-key column come from SqlSugar's entity metadata. The
            // column "Id" is the fallback when no column is marked as primary key.
            EntityInfo entityInfo = Db.EntityMaintenance.GetEntityInfo(typeof(TEntity));
            string primaryKey = entityInfo.Columns.Where(x => x.IsPrimarykey).FirstOrDefault()
                ?.DbColumnName ?? "Id";
            // Adds CreateDataInfo and UpdateDataInfo text. Each joins the user name (UserName when
            // langId is 1, else UserEname, empty if not found), localized words from
            // FLangKeyToValue with inline fallbacks, and the time. Style 121 cut to 16 characters
            // keeps the time down to the minute. Only a row with IsEnable '1' is returned.
            string sql = $@"DECLARE @langId   INT = @pLangId;
                SELECT *,
                         isnull
                         ((SELECT CASE WHEN @langId = 1 THEN UserName ELSE UserEname END
                           FROM Ghrs_User kk
                           WHERE kk.UserId = a.CreateBy),
                          '')
                       + ' '
                       + [dbo].[FLangKeyToValue] ('GHR_Common_000078', @langId, '于 ')
                       + ' '
                       + CONVERT (NVARCHAR (16), CreateTime, 121)
                       + ' '
                       + [dbo].[FLangKeyToValue] ('GHR_Common_000079', @langId, ' 创建')
                          CreateDataInfo,
                         isnull
                         ((SELECT CASE WHEN @langId = 1 THEN UserName ELSE UserEname END
                           FROM Ghrs_User kk
                           WHERE kk.UserId = a.UpdateBy),
                          '')
                       + ' '
                       + [dbo].[FLangKeyToValue] ('GHR_Common_000078', @langId, '于')
                       + ' '
                       + CONVERT (NVARCHAR (16), UpdateTime, 121)
                       + ' '
                       + [dbo].[FLangKeyToValue]
                         ('GHR_Common_000080', @langId, ' 最后修改')
                          UpdateDataInfo
                FROM {entityInfo.DbTableName} a
                WHERE a.{primaryKey} = @ID AND IsEnable='1'";
            return await Db.Ado.SqlQuerySingleAsync<TEntityDto>(sql, new { ID = objId, pLangId = LangId ?? 1 });
        }

        public async Task<TEntityDto> QueryById(object objId, bool blnUseCache = false)
        {
            // Unlike the virtual overload, this one maps the repository's entity and adds no info
            // columns or IsEnable filter.
            return Mapper.Map(await BaseDal.QueryById(objId, blnUseCache)).ToANew<TEntityDto>();
        }

        public async Task<List<TEntityDto>> QueryByIDs(object[] lstIds)
        {
            return Mapper.Map(await BaseDal.QueryByIDs(lstIds)).ToANew<List<TEntityDto>>();
        }

        public virtual async Task<ServiceFormResult<TEntityDto>> QueryForm(QueryForm body)
        {
            ServiceFormResult<TEntityDto> result = new ServiceFormResult<TEntityDto>();
            string sql = string.Empty;
            // With an id, the record is loaded by the column Id, not the metadata primary key,
            // using body.langId.
            if (body.id.HasValue)
            {
                var entityType = typeof(TEntity);
                sql = $@"DECLARE @langId   INT = @pLangId,@ID BIGINT = @pId;

                SELECT *,
                         isnull
                         ((SELECT CASE WHEN @langId = 1 THEN UserName ELSE UserEname END
                           FROM Ghrs_User kk
                           WHERE kk.UserId = a.CreateBy),
                          '')
                       + ' '
                       + [dbo].[FLangKeyToValue] ('GHR_Common_000078', @langId, '于 ')
                       + ' '
                       + CONVERT (NVARCHAR (16), CreateTime, 121)
                       + ' '
                       + [dbo].[FLangKeyToValue] ('GHR_Common_000079', @langId, ' 创建')
                          CreateDataInfo,
                         isnull
                         ((SELECT CASE WHEN @langId = 1 THEN UserName ELSE UserEname END
                           FROM Ghrs_User kk
                           WHERE kk.UserId = a.UpdateBy),
                          '')
                       + ' '
                       + [dbo].[FLangKeyToValue] ('GHR_Common_000078', @langId, '于')
                       + ' '
                       + CONVERT (NVARCHAR (16), UpdateTime, 121)
                       + ' '
                       + [dbo].[FLangKeyToValue]
                         ('GHR_Common_000080', @langId, ' 最后修改')
                          UpdateDataInfo
                FROM {EntityProperties.GetEntityTableName(entityType)} a
                WHERE a.Id = @ID";
                result.result.DT_TableDataT1 = await Db.Ado.SqlQueryAsync<TEntityDto>(sql, new { pLangId = body.langId, pId = body.id });
            }
            else
            {
                // Without an id, one default-constructed entity is mapped so the form gets a
                // single blank record.
                List<TEntity> source = new List<TEntity> { new TEntity() };
                result.result.DT_TableDataT1 = Mapper.Map(source).ToANew<List<TEntityDto>>();
            }

            dynamic JM_PageFormActionsT1 = new ExpandoObject();
            // Toolbar buttons are the page's enabled setting rows with elementType 'FnKey', with
            // titles localized through FLangKeyToValue.
            sql = $@"SELECT field fnKey, [dbo].[FLangKeyToValue] (mkey, @langId, label) fnTitle, icon
                FROM Ghrs_PageSettingEdit
                WHERE IsEnable = 1 AND pageNo = @menuName AND elementType = 'FnKey'";
            JM_PageFormActionsT1.Toolbar = await Db.Ado.SqlQueryAsync<FormToolbar>(sql, new { menuName = body.menuName, langId = body.langId });

            // ===列配置表===
            dynamic JM_TableColumnT1 = new ExpandoObject();
            JArray tableColumn = new JArray();
            // Column layout takes every other enabled setting row of the page, except FnKey and
            // PageGroup rows.
            sql = $@"SELECT field,
                       [dbo].[FLangKeyToValue] (mkey, @langId, label)
                          label,
                       required,
                       editable,
                       rowNum,
                       colNum,
                       dataType,
                       elementType,
                       dbo.FS_GetdataSourceBySet
                       (dataSource, APIDataSourceType, Ghrs_PageSettingEdit.APIDataSourceID)
                          dataSource,
                       defaultHidden,
                       isPrimaryKey,
                       isSingleColumn,multipleSelect
                FROM Ghrs_PageSettingEdit
                WHERE     IsEnable = 1
                      AND pageNo = @menuName
                      AND elementType NOT IN ('FnKey', 'PageGroup');";
            DataTable dtTableColumn = await Db.Ado.GetDataTableAsync(sql, new { menuName = body.menuName, langId = body.langId });
            for (int i = 0; i < dtTableColumn.Rows.Count; i++)
            {
                JObject detailsObj = new JObject();
                detailsObj.Add(new JProperty("field", dtTableColumn.Rows[i]["field"].ToString()));
                detailsObj.Add(new JProperty("label", dtTableColumn.Rows[i]["label"].ToString()));
                // A null database value turns into an empty string through ToString, so blank
                // flags and numbers become JSON null instead of being converted.
                detailsObj.Add(new JProperty("required", !string.IsNullOrWhiteSpace(dtTableColumn.Rows[i]["required"].ToString()) ? Convert.ToBoolean(dtTableColumn.Rows[i]["required"]) : null));
                detailsObj.Add(new JProperty("editable", !string.IsNullOrWhiteSpace(dtTableColumn.Rows[i]["editable"].ToString()) ? Convert.ToBoolean(dtTableColumn.Rows[i]["editable"]) : null));
                detailsObj.Add(new JProperty("rowNum", !string.IsNullOrWhiteSpace(dtTableColumn.Rows[i]["rowNum"].ToString()) ? Convert.ToInt32(dtTableColumn.Rows[i]["rowNum"]) : null));
                detailsObj.Add(new JProperty("colNum", !string.IsNullOrWhiteSpace(dtTableColumn.Rows[i]["colNum"].ToString()) ? Convert.ToInt32(dtTableColumn.Rows[i]["colNum"]) : null));
                detailsObj.Add(new JProperty("dataType", dtTableColumn.Rows[i]["dataType"].ToString()));
                detailsObj.Add(new JProperty("elementType", dtTableColumn.Rows[i]["elementType"].ToString()));
                detailsObj.Add(new JProperty("dataSource", dtTableColumn.Rows[i]["dataSource"].ToString()));
                // defaultHidden is passed on as a string, unlike the other flags.
                detailsObj.Add(new JProperty("defaultHidden", dtTableColumn.Rows[i]["defaultHidden"].ToString()));
                detailsObj.Add(new JProperty("isPrimaryKey", !string.IsNullOrWhiteSpace(dtTableColumn.Rows[i]["isPrimaryKey"].ToString()) ? Convert.ToBoolean(dtTableColumn.Rows[i]["isPrimaryKey"]) : null));
                detailsObj.Add(new JProperty("isSingleColumn", !string.IsNullOrWhiteSpace(dtTableColumn.Rows[i]["isSingleColumn"].ToString()) ? Convert.ToInt32(dtTableColumn.Rows[i]["isSingleColumn"]) : null));
                detailsObj.Add(new JProperty("multipleSelect", !string.IsNullOrWhiteSpace(dtTableColumn.Rows[i]["multipleSelect"].ToString()) ? Convert.ToBoolean(dtTableColumn.Rows[i]["multipleSelect"]) : null));

                tableColumn.Add(detailsObj);
            }
            JM_TableColumnT1.TableColumn = tableColumn;

            dynamic JM_PageFormT1 = new ExpandoObject();
            JArray pageForm = new JArray();
            // These layout values are fixed for every page; only pageTitle and apiName come from
            // the database.
            JObject pageFormItem = new JObject
            {
                new JProperty("disabled", false),
                new JProperty("labelAlign", "right"),
                new JProperty("labelCol", "{span: 6}"),
                new JProperty("labelWidth", 120),
                new JProperty("layout", "horizontal")
            };
            sql = $@"SELECT [dbo].[FLangKeyToValue] (MKey, @langId, MenuName) pageTitle,
                       IUDProcedure apiName
                FROM Ghrs_Menu
                WHERE MenuNo = @menuName AND IsEnable = 1";
            dtTableColumn = await Db.Ado.GetDataTableAsync(sql, new { menuName = body.menuName, langId = body.langId });
            // If no enabled menu row matches menuName, the page form has no pageTitle or apiName.
            if (dtTableColumn.Rows.Count > 0)
            {
                pageFormItem.Add(new JProperty("pageTitle", dtTableColumn.Rows[0]["pageTitle"].ToString()));
                pageFormItem.Add(new JProperty("apiName", dtTableColumn.Rows[0]["apiName"].ToString()));
            }
            pageForm.Add(pageFormItem);
            JM_PageFormT1.PageForm = pageForm;

            // === 前端提示 Action ===
            List<DT_PageMutiMsg> DT_PageMutiMsg = await _caching.GetAsync<List<DT_PageMutiMsg>>("DT_PageMutiMsg" + body.langId);
            // A missing or empty cached list both trigger a reload.
            if (DT_PageMutiMsg == null || (DT_PageMutiMsg != null && !DT_PageMutiMsg.Any()))
            {
                // The label comes from the value column for langId 1–10, falling back to
                // LangValue. Any other langId gives a null label. Only keys starting GHR_Page or
                // GHR_Common are loaded.
                sql = $@"SELECT Langkey field,
                       CASE @langId
                          WHEN 1 THEN isnull (Value01, LangValue)
                          WHEN 2 THEN isnull (Value02, LangValue)
                          WHEN 3 THEN isnull (Value03, LangValue)
                          WHEN 4 THEN isnull (Value04, LangValue)
                          WHEN 5 THEN isnull (Value05, LangValue)
                          WHEN 6 THEN isnull (Value06, LangValue)
                          WHEN 7 THEN isnull (Value07, LangValue)
                          WHEN 8 THEN isnull (Value08, LangValue)
                          WHEN 9 THEN isnull (Value09, LangValue)
                          WHEN 10 THEN isnull (Value10, LangValue)
                       END label
                FROM Ghrs_LangKey
                WHERE     (LangKey LIKE 'GHR_Page%' OR LangKey LIKE 'GHR_Common%')
                      AND IsEnable = 1";
                DT_PageMutiMsg = Db.Ado.SqlQuery<DT_PageMutiMsg>(sql, new { langId = body.langId });
                // Only a non-empty list is cached, so an empty result is queried again on the next
                // call.
                if (DT_PageMutiMsg.Any())
                {
                    await _caching.SetAsync<List<DT_PageMutiMsg>>("DT_PageMutiMsg" + body.langId, DT_PageMutiMsg);
                }
            }

            result.result.JM_PageFormActionsT1 = JM_PageFormActionsT1;
            result.result.JM_TableColumnT1 = JM_TableColumnT1;
            result.result.JM_PageFormT1 = JM_PageFormT1;
            result.result.DT_PageMutiMsg = DT_PageMutiMsg;

            return result;
        }

        public virtual async Task<long> Add(TInsertDto entity)
        {
            // The DTO is mapped to a new entity, and the repository's long result is returned
            // unchanged.
            return await BaseDal.Add(Mapper.Map(entity).ToANew<TEntity>());
        }

        public virtual async Task<List<long>> Add(List<TInsertDto> listEntity)
        {
            // A null or empty list returns null rather than an empty list, without touching the
            // repository.
            if (listEntity != null && listEntity.Any())
            {
                var userId = App.User.ID;
                string api = string.Empty;
                string ip = string.Empty;

                if (UserContext.Context != null)
                {
                    var request = UserContext.Context.Request;
                    api = request.Path.ObjToString().TrimEnd('/').ToLower();
                    ip = GetUserIp(UserContext.Context);
                }

                List<TEntity> lstEntity = new List<TEntity>();
                foreach (var item in listEntity)
                {
                    // Each DTO is copied into a fresh entity by ConvertTInsertDto2TEntity, defined
                    // in another part of this class.
                    TEntity model = new TEntity();
                    ConvertTInsertDto2TEntity(item, model);
                    lstEntity.Add(model);
                }

                lstEntity.ForEach(m =>
                {

                });

                return await BaseDal.Add(lstEntity);
            }

            return null;
        }

        public virtual async Task<bool> Update(long Id, TEditDto editModel)
        {
            // The stored entity is loaded first and the edit DTO is applied on top. Fields that
            // ConvertTEditDto2TEntity does not set keep their stored values. An id with no stored
            // row returns false without writing.
            TEntity entity = await BaseDal.QueryById(Id);
            if (entity != null)
            {
                ConvertTEditDto2TEntity(editModel, entity);
                return await BaseDal.Update(entity);
            }
            return false;
        }

        public virtual async Task<bool> Update(long Id, TEditDto editModel, List<string> lstColumns = null, List<string> lstIgnoreColumns = null, string where = "")
        {
            TEntity entity = await BaseDal.QueryById(Id);
            if (entity != null)
            {
                ConvertTEditDto2TEntity(editModel, entity);
                // Column lists and the extra where text pass through unchanged to the repository.
                return await BaseDal.Update(entity, lstColumns, lstIgnoreColumns, where);
            }
            return false;
        }

        public async Task<bool> Update(Dictionary<long, TEditDto> editModels)
        {
            if (editModels != null && editModels.Count > 0)
            {
                Dictionary<long, TEntity> upsert_main = new Dictionary<long, TEntity>();

                foreach (KeyValuePair<long, TEditDto> edit in editModels)
                {
                    // Ids with no stored row are left out of the batch silently, and the rest go
                    // to the repository as one dictionary keyed by id.
                    TEntity entity = await BaseDal.QueryById(edit.Key);
                    if (entity != null)
                    {
                        ConvertTEditDto2TEntity(edit.Value, entity);
                        upsert_main.Add(edit.Key, entity);
                    }
                }
                return upsert_main != null ? await BaseDal.Update(upsert_main) : false;
            }
            return false;
        }

        public async Task<bool> Update(List<TEntity> listEntity)
        {
            string api = string.Empty;
            string ip = string.Empty;
            var request = UserContext.Context.Request;
            api = request.Path.ObjToString().TrimEnd('/').ToLower();
            ip = GetUserIp(UserContext.Context);

            listEntity.ForEach(m =>
            {

            });
            return await BaseDal.Update(listEntity);
        }

        public async Task<bool> Update(TEntity entity, string where)
        {
            // A null entity returns false. Otherwise only the where text is passed, with no column
            // lists.
            if (entity != null)
            {

                return await BaseDal.Update(entity, null, null, where);
            }
            return false;
        }

        /// <summary>
        /// 原生sql更新
        /// </summary>
        /// <param name="operateAnonymousObjects">匿名对象</param>
        /// <returns></returns>
        public async Task<bool> Update(object operateAnonymousObjects)
        {
            return await BaseDal.Update(operateAnonymousObjects);
        }

        public async Task<bool> Update(TEntity entity, List<string> lstColumns = null, List<string> lstIgnoreColumns = null, string where = "")
        {
            return await BaseDal.Update(entity, lstColumns, lstIgnoreColumns, where);
        }

        public async Task<bool> Update(List<TEntity> entitys, List<string> lstColumns = null, List<string> lstIgnoreColumns = null, string where = "")
        {
            return await BaseDal.Update(entitys, lstColumns, lstIgnoreColumns, where);
        }

        public async Task<bool> Delete(TEntity entity)
        {
            return await BaseDal.Delete(entity);
        }

        public async Task<bool> DeleteById(object id)
        {
            return await BaseDal.DeleteById(id);
        }

        public virtual async Task<bool> DeleteById1(object id)
        {
            // Only a boxed long or a long[] is accepted. For example, a boxed int 5 fails both
            // type tests and returns false, as does null.
            if (id != null)
            {
                if (id is long singleId)
                {
                    List<long> list = new List<long>();
                    list.Add(singleId);
                    return await DeleteByIds(list.Cast<object>().ToArray());
                }
                if (id is long[] idArray)
                {
                    return await DeleteByIds(idArray.Cast<object>().ToArray());
                }
            }
            return false;
        }

        public async Task<bool> DeleteByIds(object[] ids)
        {
            return await BaseDal.DeleteByIds(ids);
        }

        public virtual async Task<bool> DeleteByIds1(long[] ids)
        {
            // Each id is deleted through DeleteById one at a time. True is returned once the loop
            // ends, without looking at each result; only a null array gives false.
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    await DeleteById(id);
                }
                return true;
            }
            return false;
        }

        public async Task<bool> Delete(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await BaseDal.Delete(whereExpression);
        }

        public async Task<List<TEntity>> Query()
        {
            return await BaseDal.Query();
        }

        public async Task<List<TEntity>> Query(string where)
        {
            return await BaseDal.Query(where);
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await BaseDal.Query(whereExpression);
        }

        public virtual async Task<List<TEntityDto>> QueryDto(Expression<Func<TEntity, bool>> whereExpression)
        {
            return Mapper.Map(await BaseDal.Query(whereExpression)).ToANew<List<TEntityDto>>();
        }

        public virtual async Task<TEntity> QuerySingle(object objId)
        {
            // Returns the entity itself, with no DTO mapping.
            return await BaseDal.QueryById(objId);
        }

        public async Task<TEntity> QuerySingle(Expression<Func<TEntity, bool>> whereExpression)
        {
            // The whole match list is fetched, then the first row is taken. The result is null
            // when nothing matches or the list is null.
            List<TEntity> list = await BaseDal.Query(whereExpression);
            return list?.FirstOrDefault();
        }
        #endregion
    }
}
