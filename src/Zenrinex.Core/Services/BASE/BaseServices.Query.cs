/*
 * A generic service base's query half. Most methods hand their arguments straight to BaseDal.
 * QueryFilterPage instead builds its own SQL Server text: a count and a ROW_NUMBER paging window
 * over the entity's table, with data-permission, IsEnable, caller and JSON filters, and display
 * names joined from Ghrs_User. ExportExcel reuses that path to fetch every matching row, turns
 * them into a DataTable with Sort and ToDataTable, and writes an xlsx under wwwroot. ImportExcel
 * and DownloadExcel draw their column layout from QueryExportColumn. CheckOnly and the
 * CheckCodeExist overloads run COUNT queries and throw when a value already exists.
 */
using System.Collections;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using AgileObjects.AgileMapper;
using Newtonsoft.Json.Linq;
using Zenrinex.Core.Base.IServices;
using Zenrinex.Core.Common;
using Zenrinex.Core.Common.Enums;
using Zenrinex.Core.DB.Dapper;
using Zenrinex.Core.DB.Dapper.Extensions;
using Zenrinex.Core.Extensions;
using Zenrinex.Core.Helper;
using Zenrinex.Core.IRepository.Base;
using Zenrinex.Core.Model;
using Zenrinex.Core.Model.Entity;
using Zenrinex.Core.Model.Models;
using Microsoft.AspNetCore.Http;
using SqlSugar;

namespace Zenrinex.Core.Services.BASE
{
    /// <summary>
    /// 底层Service层，实现常用的增删改查，如果底层方法不能满足你，请在你的Service层重写方法。
    /// 若在Service已经重写所需方法，在Controller直接调用即可
    /// </summary>
    public partial class BaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> : IBaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> where TEntity : class, new()
    {
        #region Query

        /// <summary>
        /// Loads the entity through QuerySingle and maps it with AgileMapper into a new DTO
        /// instance. When nothing matches, it returns default before mapping, so the mapper never
        /// receives null.
        /// </summary>
        public virtual async Task<TEntityDto> QuerySingleDto(Expression<Func<TEntity, bool>> whereExpression)
        {
            TEntity single = await QuerySingle(whereExpression);
            if (single == null) return default;
            return Mapper.Map(single).ToANew<TEntityDto>();
        }

        /// <summary>
        /// Projection query with no filter, so every row of the table is projected.
        /// </summary>
        public async Task<List<TResult>> Query<TResult>(Expression<Func<TEntity, TResult>> expression)
        {
            return await BaseDal.Query(expression);
        }

        /// <summary>
        /// orderByFileds is passed through as text, so it must use column names that BaseDal's
        /// ordering accepts.
        /// </summary>
        public async Task<List<TResult>> Query<TResult>(Expression<Func<TEntity, TResult>> expression
            , Expression<Func<TEntity, bool>> whereExpression
            , string orderByFileds)
        {
            return await BaseDal.Query(expression, whereExpression, orderByFileds);
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderByExpression, bool isAsc = true)
        {
            return await BaseDal.Query(whereExpression, orderByExpression, isAsc);
        }

        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, string orderByFileds)
        {
            return await BaseDal.Query(whereExpression, orderByFileds);
        }

        /// <summary>
        /// Both the filter and the ordering are raw SQL fragments handed unchanged to BaseDal.
        /// </summary>
        public async Task<List<TEntity>> Query(string where, string orderByFileds)
        {
            return await BaseDal.Query(where, orderByFileds);
        }

        /// <summary>
        /// Runs caller-written SQL; the selected columns must map onto TEntity for rows to fill.
        /// </summary>
        public async Task<List<TEntity>> QuerySql(string sql, SugarParameter[] parameters = null)
        {
            return await BaseDal.QuerySql(sql, parameters);
        }

        public async Task<DataTable> QueryTable(string sql, SugarParameter[] parameters = null)
        {
            return await BaseDal.QueryTable(sql, parameters);
        }

        /// <summary>
        /// top caps how many rows come back after orderByFileds is applied by BaseDal.
        /// </summary>
        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, int top, string orderByFileds)
        {
            return await BaseDal.Query(whereExpression, top, orderByFileds);
        }

        public async Task<List<TEntity>> Query(string where, int top, string orderByFileds)
        {
            return await BaseDal.Query(where, top, orderByFileds);
        }

        /// <summary>
        /// Returns only the rows of one page; use QueryPage when the total count is also needed.
        /// </summary>
        public async Task<List<TEntity>> Query(Expression<Func<TEntity, bool>> whereExpression, int pageIndex, int pageSize, string orderByFileds)
        {
            return await BaseDal.Query(whereExpression, pageIndex, pageSize, orderByFileds);
        }

        public async Task<List<TEntity>> Query(string where, int pageIndex, int pageSize, string orderByFileds)
        {
            return await BaseDal.Query(where, pageIndex, pageSize, orderByFileds);
        }

        /// <summary>
        /// Defaults give page 1 of 20 rows, with a null ordering left to BaseDal.
        /// </summary>
        public async Task<PageModel<TEntity>> QueryPage(Expression<Func<TEntity, bool>> whereExpression, int pageIndex = 1, int pageSize = 20, string orderByFileds = null)
        {
            return await BaseDal.QueryPage(whereExpression, pageIndex, pageSize, orderByFileds);
        }

        /// <summary>
        /// 通过过滤实体类型实现分页服务
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public virtual async Task<ServicePageResult<TEntityDto>> QueryFilterPage(QueryBody filter)
        {

            // Passes no extra condition and keeps the default IsEnable = true, so only rows with
            // IsEnable = 1 are paged.
            return await QueryFilterPage(filter, null);

        }

        /// <summary>
        /// 通过过滤实体类型实现分页服务，自定义连接条件
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="condition">自定义连接条件</param>
        /// <param name="IsEnable">为null不过滤IsEnable,为true则采用 IsEnable=1,为false则采用IsEnable=0</param>
        /// <returns></returns>
        public virtual async Task<ServicePageResult<TEntityDto>> QueryFilterPage(QueryBody filter, string condition, bool? IsEnable = true)
        {
            // orderBy is later spliced into ROW_NUMBER() OVER (ORDER BY ...), so only word
            // characters, whitespace, commas, dots and square brackets are accepted. A blank value
            // or one with other characters falls back to CreateTime1 DESC, meaning the most
            // recently updated or created rows come first. For example, "Name ASC, Id" is kept,
            // while "Name(1)" is replaced.
            if (string.IsNullOrWhiteSpace(filter.orderBy) || !Regex.IsMatch(filter.orderBy, @"^[\w\s,\.\[\]]+$"))
            {
                filter.orderBy = "CreateTime1 DESC";
            }
            // A page size of 0 would make the window NUM <= 0 and return nothing, so 0 is turned
            // into one large page of up to 10000 rows.
            if (filter.pageSize == 0)
            {
                filter.pageSize = 10000;
            }

            Type entityType = typeof(TEntity);
            // The entity's property list is used twice below: to decide whether the
            // data-permission filter applies, and to whitelist JSON filter keys.
            IEnumerable<PropertyInfo> properties = entityType.GetGenericProperties();
            // The count reads the bare table under alias A so that the same WHERE text can be
            // appended to both this query and the data query.
            var countSql = $" SELECT COUNT(1) FROM  { entityType.GetEntityTableName() } A";
            // langId is declared as a SQL variable, and this statement is prefixed to the batch
            // before it runs. A value of 1 selects UserName; any other value selects UserEname.
            var declare = $"DECLARE @langId   INT = {filter.langId};";
            // Besides every table column, this adds the creator and updater display names (an
            // empty string when no Ghrs_User row matches) and CreateTime1. CreateTime1 is
            // UpdateTime when present and CreateTime otherwise, and it is the default sort key.
            var sql = $@" SELECT A.*,
                           ISNULL ((SELECT CASE WHEN @langId = 1 THEN UserName ELSE UserEname END
                                    FROM Ghrs_User B
                                    WHERE B.UserId = A.CreateBy),
                                   '') CreateDataInfo,
                           ISNULL ((SELECT CASE WHEN @langId = 1 THEN UserName ELSE UserEname END
                                    FROM Ghrs_User B
                                    WHERE B.UserId = A.UpdateBy),
                                   '') UpdateDataInfo, ISNULL(A.UpdateTime, A.CreateTime) CreateTime1
                    FROM { entityType.GetEntityTableName() } A";

            //数据权限
            var where = $" WHERE 1=1 ";
            // Only entities with a DataBelongID property get the permission filter. It keeps the
            // rows for which the database function returns 1 for the current user's ID.
            if (properties.Any(x => x.Name == "DataBelongID"))
            {
                where += $" AND dbo.FUserDataBelongPriv ({App.User.ID}, A.DataBelongID, NULL) = 1";
            }
            //是否启用
            if (IsEnable == true)
            {
                where += $" AND IsEnable = 1";
            }
            else if (IsEnable == false)
            {
                where += $" AND IsEnable = 0";
            }

            // The caller's condition is appended verbatim after AND. ExportExcel relies on this to
            // pass an Id IN list.
            if (!string.IsNullOrWhiteSpace(condition))
            {
                where = where + " AND " + condition;
            }

            if (filter.jsonParam != null)
            {
                // Each top-level property of the JSON object is a candidate equality or range
                // filter handled by DealConditions.
                foreach (var item in filter.jsonParam.Properties())
                {
                    var key = item.Name;
                    var condVal = item.Value.ToString();

                    // Paging values can travel inside jsonParam, but they are not table columns,
                    // so they are skipped.
                    if (key == "page" || key == "pageSize")
                    {
                        continue;
                    }

                    // A key must match an entity property name exactly (case-sensitive), and a
                    // blank value means "no filter". So {"Name": ""} adds nothing, and an unknown
                    // key is ignored.
                    if (!properties.Any(x => x.Name == key) || string.IsNullOrWhiteSpace(condVal))
                    {
                        continue;
                    }

                    where = DealConditions(where, key, condVal);
                }
            }
          
            // The same WHERE goes to both statements, so total counts every filtered row before
            // paging.
            sql += where;
            countSql += where;
              var total = await Db.Ado.GetIntAsync(countSql);
            // The filtered query is wrapped so that ROW_NUMBER numbers the whole filtered set in
            // orderBy order; the window below then picks one page. The sort names must be columns
            // of the filtered select, such as CreateTime1.
            sql = $@"SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY {filter.orderBy}) NUM FROM (SELECT * FROM ({sql} ";

            sql += @") A ) B ) C";

            // Window bounds for pageNum 2 and pageSize 20: NUM > 20 AND NUM <= 40, which returns
            // rows 21 to 40. A pageNum of 0 or less yields an empty page.
            sql += $@" WHERE NUM <= {filter.pageNum * filter.pageSize} AND NUM > {(filter.pageNum - 1) * filter.pageSize}";

   
            // The DECLARE must sit in the same batch as the query that references @langId.
            sql = declare + sql;
            // Columns are mapped onto the DTO by name, so CreateDataInfo, UpdateDataInfo and
            // CreateTime1 fill only if the DTO has matching properties.
            List<TEntityDto> entitys = await Db.Ado.SqlQueryAsync<TEntityDto>(sql);
            if (entitys != null)
            {
                //填充DataBelongName
                Type entityTypeDto = typeof(TEntityDto);
                // The DTO may lack DataBelongID. In that case the null-conditional read below
                // gives null and no row gets a name.
                PropertyInfo dyDataBelongID = entityTypeDto.GetProperty("DataBelongID");
                if (entityTypeDto.GetGenericProperties().Any(x => x.Name == "DataBelongName")) 
                {
                    // Each row with a non-null DataBelongID costs one awaited GetDataBelongName
                    // call, so a page of 50 such rows makes 50 lookups.
                    for (int i = 0; i < entitys.Count; i++)
                    {
                        var value = dyDataBelongID?.GetValue(entitys[i]);
                        if (value != null)
                        {
                            PropertyInfo dyDataBelongName = entityTypeDto.GetProperty("DataBelongName");
                            dyDataBelongName.SetValue(entitys[i], await GetDataBelongName(UtilHelper.ObjToInt(value)));
                        }
                    }
                }                
            }
            // The page number and size echoed back are the adjusted ones. For example, a request
            // with pageSize 0 reports 10000.
            return new ServicePageResult<TEntityDto>(filter.pageNum, total, filter.pageSize, entitys);
        }

        /// <summary>
        /// Builds one page of up to 1000000 rows so the export gets every matching row in a single
        /// QueryFilterPage call, with IsEnable = 1 applied by default.
        /// </summary>
        public virtual async Task<ServiceResult<ExcelData>> ExportExcel(QueryExport body)
        {
            QueryBody filter = new ();
            filter.pageNum = 1;
            filter.jsonParam = body.jsonParam;
            filter.pageSize = 1000000;
            filter.langId = body.langId;
            string condition = "1=1";
            // Selected row keys narrow the export to those Ids. For keys [5, 9] the condition
            // becomes "1=1 AND Id IN(5,9)", which QueryFilterPage then prefixes with AND.
            if (body.exportSet.SelectRowKeys != null && body.exportSet.SelectRowKeys.Any())
            {
                condition = condition + " AND Id IN(" + string.Join(",", body.exportSet.SelectRowKeys) + ")";
            }
            var result = await QueryFilterPage(filter, condition);
            //表头
            string headSql = $@"SELECT *
                            FROM Ghrs_PageSettingQuery
                            WHERE     IsEnable = 1
                                  AND PageNo = @PageNo
                                  AND (defaultHidden = 'false' OR defaultHidden is null OR defaultHidden ='')
                            ORDER BY SortNo ASC";
            // Column settings for the page come from body.menuName, skipping hidden columns and
            // ordered by SortNo. When no explicit field list is sent, this order becomes the
            // sheet's column order.
            List<QueryExportColumn> columns = DbAccess.QueryList<QueryExportColumn>(headSql, new { PageNo = body.menuName });

            //以前台传送的字段为依据导出，导出字段为空则以设置中的选中列为依据
            Dictionary<string, string> fieldDescs = new Dictionary<string, string>();
            // Requested fields keep the caller's order. A field absent from the settings is
            // dropped, and a repeated field is added only once, labelled from its first matching
            // setting.
            if (body.exportSet.ExFields.Any())
            {
                body.exportSet.ExFields.ForEach(x =>
                {
                    if (columns.Any(o => o.field == x))
                    {
                        string label = columns.FirstOrDefault(o => o.field == x)?.label;
                        if (!fieldDescs.ContainsKey(x))
                        {
                            fieldDescs.Add(x, label);
                        }
                    }
                });
            }
            else
            {
                // ToDictionary throws if the settings list the same field twice.
                fieldDescs = columns.ToDictionary(item => item.field, item => item.label);
            }
            // The rows of the page result become a DataTable whose headers are the labels, in
            // field order.
            DataTable dataTable = ToDataTable(result.result.DT_TableDataT1, fieldDescs);
            // A fresh snowflake ID gives every export its own folder, so two exports with the same
            // title do not overwrite each other.
            long idExport = SnowFlakeSingle.instance.getID();

            // The physical root is the process's current directory plus wwwroot; the relative part
            // is reused for the returned path.
            string environmentPath = Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + "wwwroot";
            string filePathRelative = System.IO.Path.DirectorySeparatorChar + "files" + System.IO.Path.DirectorySeparatorChar + "export" + System.IO.Path.DirectorySeparatorChar + idExport + System.IO.Path.DirectorySeparatorChar;
            //检测是否存在文件夹

            if (!Directory.Exists(environmentPath + filePathRelative))
            {
                Directory.CreateDirectory(environmentPath + filePathRelative);
            }
            // GetFileName strips any directory part of the title, so the file always lands inside
            // the new export folder.
            filePathRelative += $"{System.IO.Path.GetFileName(body.exportSet.TitleName)}.xlsx";
            NPOIHelper.ExportExcel(dataTable, body.exportSet.TitleName, 
                "sheet1", environmentPath + filePathRelative);

            // The returned path is the relative location under an /Advanced prefix, while fileName
            // keeps the full title as given.
            ExcelData em = new ExcelData()
            {
                filePath = "/Advanced" + filePathRelative,
                fileName = body.exportSet.TitleName + ".xlsx",
            };
            return ServiceResult<ExcelData>.OprateSuccess("导出成功", em);
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="ExportFields"></param>
        /// <returns></returns>
        public static (List<string>, List<string>) Sort(Dictionary<string, string> columns, List<string> ExportFields)
        {
            // Splits a field-to-label dictionary into two index-aligned lists. The order follows
            // ExportFields when it is given, and the dictionary's own enumeration order otherwise.
            List<string> keySorted = new List<string>();
            List<string> valueSorted = new List<string>();
            if (ExportFields == null || ExportFields.Count == 0)
            {
                // ToDataTable always passes null here, so for it Sort just splits the dictionary
                // in insertion order.
                return (columns.Keys.ToList(), columns.Values.ToList());
            }
            // Fields not in the dictionary are skipped, and a field repeated in ExportFields
            // appears twice. For example, {Code: "Code Label", Name: "Name Label"} with [Name, X,
            // Code] gives keys [Name, Code] and values [Name Label, Code Label].
            foreach (var item in ExportFields)
            {
                foreach (var item2 in columns)
                {
                    if (item2.Key == item)
                    {
                        keySorted.Add(item2.Key);
                        valueSorted.Add(item2.Value);
                    }
                }
            }
            return (keySorted, valueSorted);
        }

        /// <summary>
        /// Builds a DataTable whose columns follow the fieldDescs order. Without a propertyName
        /// filter, each column is titled by its label; with one, it is titled by the field name.
        /// Fields with no matching property produce no column.
        /// </summary>
        public static DataTable ToDataTable(List<TEntityDto> list, Dictionary<string, string> fieldDescs = null, params string[] propertyName)
        {
            var cols = Sort(fieldDescs, null);
            List<string> columns = cols.Item1;
            List<string> fieldLabels = cols.Item2;
            List<string> propertyNameList = new List<string>();
            if (propertyName != null)
                propertyNameList.AddRange(propertyName);

            DataTable result = new DataTable();
            // An empty list returns a table with no columns and no rows.
            if (list.Count > 0)
            {
                // Properties are read from the first item's runtime type and used for every row.
                PropertyInfo[] propertys = list[0].GetType().GetProperties();
                for (int i = 0; i < columns.Count; i++)
                {
                    foreach (PropertyInfo pi in propertys)
                    {

                        if (propertyNameList.Count == 0)
                        {
                            //将可空类型转换成基础类型
                            var colType = pi.PropertyType;
                            if (colType.IsGenericType && colType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            {
                                colType = colType.GetGenericArguments()[0];
                            }
                            if (columns[i] == pi.Name)
                            {
                                // DataTable columns cannot hold Nullable<T>, hence the unwrapped
                                // type; null values still load as DBNull.
                                result.Columns.Add(fieldLabels[i], colType);
                            }
                        }
                        else
                        {
                            if (propertyNameList.Contains(pi.Name))
                            {
                                if (columns[i] == pi.Name)
                                {
                                    result.Columns.Add(columns[i], pi.PropertyType);
                                }
                            }
                        }
                    }
                }
                // Each row's values are collected in the same field order used to create the
                // columns, so positions line up with the columns.
                for (int i = 0; i < list.Count; i++)
                {
                    ArrayList tempList = new ArrayList();
                    for (int j = 0; j < columns.Count; j++)
                    {
                        foreach (PropertyInfo pi in propertys)
                        {
                            if (columns[j] == pi.Name)
                            {
                                if (propertyNameList.Count == 0)
                                {
                                    object objValue = pi.GetValue(list[i], null);
                                    tempList.Add(objValue);
                                }
                                else
                                {
                                    if (propertyNameList.Contains(pi.Name))
                                    {
                                        object objValue = pi.GetValue(list[i], null);
                                        tempList.Add(objValue);
                                    }
                                }
                            }
                        }
                    }
                    object[] array = tempList.ToArray();

                    // LoadDataRow with acceptChanges true adds the row as unchanged. A row that
                    // throws while loading is skipped, and the loop continues with the next item.
                    try
                    {
                        result.LoadDataRow(array, true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        public virtual async Task<ServiceResult<ExcelData>> ImportExcel(IFormFile file, string menuName = null, long? MasterId = null)
        {
            ExcelData data = new ExcelData();
            // Item1 is the relative origin folder and Item2 the physical path of the saved upload.
            var result =await  ReportHelper.GetImportFilePath(file, menuName);
            string originPath = result.Item1;
            string filePath = result.Item2;
            long idClass = SnowFlakeSingle.instance.getID();
            // The error workbook gets a new snowflake name in the same origin folder, keeping the
            // upload's extension.
            string errorFileName = originPath + SnowFlakeSingle.instance.getID() + 
                FileHelper.GetPostfixStr(filePath);            
            // Only the sheet with this fixed name is read into dt.
            DataTable dt = ReportHelper.ReadImportExcel(filePath, "导入数据");
            List<QueryExportColumn> columns =await  QueryExportColumn(menuName);

            (List<Dictionary<string, object>> dictList, int errorCount) = await ReportHelper.ValidImportExcel(Db, columns, dt);
            // Import is all or nothing: any error writes dt out as an error workbook and returns
            // its /Advanced path and count, with no rows inserted. Otherwise every row goes into
            // the entity's table in one insert. Both branches return the same success result, so
            // callers must read ErrorCount.
            if (errorCount > 0)
            {
                NPOIHelper.ExportExcel(dt, null, "导入数据", FileHelper.GetPhysicsPath() + errorFileName);
                data.filePath = "/Advanced" + errorFileName;
                data.ErrorCount = errorCount;
            }
            else
            {
                 Type entityType = typeof(TEntity);
                await Db.Insertable(dictList).AS(entityType.GetEntityTableName()).ExecuteCommandAsync();
                data.SuccessCount = dictList.Count;
            }
            return ServiceResult<ExcelData>.OprateSuccess("导入成功！", data);
        }

        /// <summary>
        /// Reads the edit-page settings for a menu in row-then-column order (both cast to INT),
        /// giving sortNum. The label is translated with language 1, and the data source is resolved
        /// through a database function. Multi-select elements get a "_multiple" suffix. Comment
        /// holds a hint text chosen by the first matching WHEN, so a required YearMonthPicker gets
        /// the first hint.
        /// </summary>
        public async Task<List<QueryExportColumn>> QueryExportColumn(string menuName)
        {
            string sql = @"SELECT Row_Number ()
                              OVER (ORDER BY CONVERT (INT, rowNum), CONVERT (INT, colNum))
                              sortNum,
                           field,
                           [dbo].[FLangKeyToValue] (mkey, 1, label)
                              label,
                           dbo.FS_GetdataSourceBySet
                           (dataSource, APIDataSourceType, Ghrs_PageSettingEdit.APIDataSourceID)
                              dataSource,
                           APIDataSourceType
                              dataSourceType,
                           required,
                           dataType,
                           CONVERT (NVARCHAR (1000), '')
                              commentText                                             -- StaffWith
                                         ,
                             elementType
                           + CASE WHEN multipleSelect = 'true' THEN '_multiple' ELSE '' END
                              elementType,
                           APIDataSourceID
                              dataSourceId,
                           CASE
                              WHEN elementType = 'YearMonthPicker' AND required = 'true'
                              THEN
                                 '必填;输入年月,如(2024-01)，不是年月日'
                              WHEN elementType = 'YearMonthPicker'
                              THEN
                                 '输入年月,如(2024-01)，不是年月日'
                              WHEN required = 'true'
                              THEN
                                 '必填'
                              WHEN required = 'true' AND dataType = 'int'
                              THEN
                                 '必填且输入整数'
                              WHEN required = 'true' AND dataType = 'decimal'
                              THEN
                                 '必填且输入整数'
                              WHEN required = 'false' AND dataType = 'int'
                              THEN
                                 '输入整数'
                              WHEN elementType = 'GDatePicker'
                              THEN
                                 '输入日期'
                              ELSE
                                 NULL
                           END
                              Comment
                    FROM Ghrs_PageSettingEdit
                    WHERE     IsEnable = 1
                          AND elementType NOT IN ('FnKey', 'PageGroup')
                          AND pageNo = @menuName
                          --and editable = 'true'
                          AND defaultHidden ! = 'true'
                          AND elementType ! = 'FileUpload'
                          AND dataType ! = ''";
            return await Db.Ado.SqlQueryAsync<QueryExportColumn>(sql, new { menuName });
        }

        public virtual async Task<ServiceResult<string>> DownloadExcel(string menuName)
        {
            Type entityType = typeof(TEntity);
            List<QueryExportColumn> columns = await  QueryExportColumn(menuName);
            // One enabled sample row supplies the table's column schema for the template.
            DataTable dt = await   Db.Ado.GetDataTableAsync($"SELECT TOP 1 * FROM " + entityType.GetEntityTableName() + " WHERE IsEnable=1");
            // The download name starts with the menu's display name, then a second-level timestamp
            // and .xlsx. The message carries this name, and the data carries the generated
            // template path.
            var fileName =  await  Db.Ado.GetStringAsync($@"SELECT MenuName FROM Ghrs_Menu WHERE MenuNo = @menuName", new SugarParameter("@menuName", menuName));
             string newFileName = ReportHelper.ImportTemplate(Db, columns, dt, menuName);
            return ServiceResult<string>.OprateSuccess(fileName + "_" + DateTimeHelper.ConvertToSecondString1(DateTime.Now) + ".xlsx", newFileName);
        }


        /// <summary>
        /// Joins three entity types through BaseDal. A null whereLambda is passed through
        /// unchanged.
        /// </summary>
        public async Task<List<TResult>> QueryMuch<T, T2, T3, TResult>(
            Expression<Func<T, T2, T3, object[]>> joinExpression,
            Expression<Func<T, T2, T3, TResult>> selectExpression,
            Expression<Func<T, T2, T3, bool>> whereLambda = null) where T : class, new()
        {
            return await BaseDal.QueryMuch(joinExpression, selectExpression, whereLambda);
        }

        /// <summary>
        /// 无关联分页多条件查询，就是query不用出现select！
        /// </summary>
        /// <param name="pagination">实体类Pagination</param>
        /// <returns></returns>
        public async Task<PageModel<TEntity>> QueryPage(PaginationModel pagination)
        {
            // The condition text is turned into a predicate and paged through the expression-based
            // QueryPage, so the defaults and ordering rules of BaseDal.QueryPage apply.
            Expression<Func<TEntity, bool>> lambda = DynamicLinqFactory.CreateLambda<TEntity>(pagination.Conditions);
            return await QueryPage(lambda, pagination.PageIndex, pagination.PageSize, pagination.OrderByFileds);

        }

        #endregion

        #region 分表方法

        /// <summary>
        /// 插入分表实体(新增数据自动进最新的表)
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<List<long>> AddSplit(TEntity entity)
        {
            // New rows go to the table BaseDal chooses for split storage; the returned list holds
            // the generated IDs.
            return await BaseDal.AddSplit(entity);
        }

        /// <summary>
        /// 更新分表实体  建议传需要修改的数据
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="dateTime">唯一标识字段 默认回去CreateTime</param>
        /// <returns></returns>
        public async Task<bool> UpdateSplit(TEntity entity, DateTime dateTime)
        {
            // dateTime selects which split table the row lives in.
            return await BaseDal.UpdateSplit(entity, dateTime);
        }

        /// <summary>
        /// 删除分表实体
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="dateTime">唯一标识字段 默认回去CreateTime</param>
        /// <returns></returns>
        public async Task<bool> DeleteSplit(TEntity entity, DateTime dateTime)
        {
            return await BaseDal.DeleteSplit(entity, dateTime);
        }


        /// <summary>
        /// 通过(分/id)查询   如果存在跨表情况查第一张表和那当前时间戳/id
        /// </summary>
        /// <param name="objId"></param>
        /// <returns></returns>
        public async Task<TEntity> QueryByIdSplit(object objId)
        {
            // The lookup runs by ID across the split tables as BaseDal decides.
            return await BaseDal.QueryByIdSplit(objId);
        }


        /// <summary>
        /// 通过分表实体类型实现分页服务
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="orderByFields"></param>
        /// <returns></returns>
        public async Task<PageModel<TEntity>> QueryPageSplit
        (Expression<Func<TEntity, bool>> whereExpression, DateTime beginTime, DateTime endTime,
            int pageIndex = 1, int pageSize = 20, string orderByFields = null)
        {

            // beginTime and endTime bound which split tables are searched before the page is cut.
            return await BaseDal.QueryPageSplit(whereExpression, beginTime, endTime, pageIndex, pageSize, orderByFields);
        }

        #endregion


        #region 其他方法或功能
        public static string GetUserIp(HttpContext context)
        {
            string realIP = null;
            string forwarded = null;
            var result = context.Connection.RemoteIpAddress.ToString();
            if (context.Request.Headers.ContainsKey("X-Real-IP"))
            {
                realIP = context.Request.Headers["X-Real-IP"].ToString();
                if (realIP != result) {
                    result = realIP;
                }
            }

            if (context.Request.Headers.ContainsKey("X-Forwarded-For"))
            {
                forwarded = context.Request.Headers["X-Forwarded-For"].ToString();
                if(forwarded != result)
                {
                    result = forwarded;
                }
            }

            result = result.Replace("::ffff:", null);
            return result;
        }

        /// <summary>
        /// Copies each public property of the edit DTO whose name also exists on the entity. The
        /// value, null included, is passed to SetValueForField, and names found only on the DTO are
        /// ignored.
        /// </summary>
        protected void ConvertTEditDto2TEntity(TEditDto source, TEntity dest)
        {
            var properties = typeof(TEditDto).GetProperties();
            foreach (var pi in properties)
            {
                //ture代表源对象有该属性名,反之亦然
                if (dest.HasField(pi.Name))
                {
                    dest.SetValueForField(pi.Name, pi.GetValue(source, null));
                }
            }
        }

        /// <summary>
        /// Same name-matched copy as the edit variant, driven by the insert DTO's properties.
        /// </summary>
        protected void ConvertTInsertDto2TEntity(TInsertDto source, TEntity dest)
        {
            var properties = typeof(TInsertDto).GetProperties();
            foreach (var pi in properties)
            {
                //ture代表源对象有该属性名,反之亦然
                if (dest.HasField(pi.Name))
                {
                    dest.SetValueForField(pi.Name, pi.GetValue(source, null));
                }
            }
        }

        /// <summary>
        ///  检查 pefritm_id 是否存在重复
        /// </summary>
        /// <param name="entity">操作的实体类型</param>
        /// <param name="id">实体的id,如果id有值,检查的值不存在自己,如果递id没值,检查的值库里面所有数据比较</param>
        public static void CheckOnly(TEntity entity, long? id = null)
        {
            // GetOnlyList fills three parallel lists: the column to check, the entity's value and
            // a display name. Each is checked in turn, and the first duplicate throws, so later
            // columns go unchecked. A non-null id switches to the update check, which ignores the
            // row with that ID.
            var tableName = EntityProperties.GetEntityTableName(typeof(TEntity));
            //获取所有需要检查重复数据的列名
            List<string> columns = new List<string>();
            List<object> val = new List<object>();
            List<string> pName = new List<string>();
            EntityProperties.GetOnlyList(entity, ref columns, ref val, ref pName);
            //数据重复检查
            for (int i = 0; i < columns.Count; i++)
            {
                CheckCodeExist(tableName, columns[i], val[i], id.HasValue ? ModifyType.UPDATE : ModifyType.SAVE,
                    pName[i], (id));
            }
        }

        /// <summary>
        /// Reorders the arguments into the bool-returning overload and discards its result; the
        /// catch only rethrows, keeping the original stack trace.
        /// </summary>
        public static void CheckCodeExist(string tableName, string fieldName, object fieldValue, ModifyType modifyType, string promptName,
                long? rowid = null,
                string whereCondition = null)
        {
            try
            {
                CheckCodeExist(tableName, fieldName, fieldValue, modifyType, rowid, promptName, whereCondition);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SAVE counts enabled rows with the same value; UPDATE also excludes the row whose ID
        /// equals rowid and needs rowid to have a value. The value is sent as a string parameter. A
        /// match throws a message such as "Code【A01】已经存在！" for prompt "Code" and value "A01", so
        /// the method only ever returns false. Other ModifyType values run no query.
        /// </summary>
        public static bool CheckCodeExist(string tableName, string fieldName, object fieldValue, ModifyType modifyType, long? rowid,
            string promptName, string whereCondition)
        {
            try
            {
                bool isCheckError = false;
                if (modifyType == ModifyType.SAVE)
                {
                    String sql = string.Empty;
                    sql = "SELECT COUNT(*) FROM " + tableName + " WHERE " + fieldName + "=@fieldValue AND IsEnable=1";
                    if (!string.IsNullOrEmpty(whereCondition))
                    {
                        sql += " AND " + whereCondition;
                    }
                    int count = Convert.ToInt32(DbAccess.ExecuteScalar(sql, new { fieldValue = Convert.ToString(fieldValue) }));
                    if (count > 0)
                    {
                        isCheckError = true;
                        throw new Exception(string.Format("{0}【{1}】已经存在！", promptName, fieldValue));
                    }
                    else
                    {
                        isCheckError = false;
                    }
                }
                else if (modifyType == ModifyType.UPDATE)
                {
                    String sql = string.Empty;
                    sql = "SELECT COUNT(*) FROM " + tableName + " WHERE " + fieldName + "=@fieldValue AND IsEnable=1 AND ID!='" + rowid.Value + "'";
                    if (!string.IsNullOrEmpty(whereCondition))
                    {
                        sql += " AND " + whereCondition;
                    }
                    int count = Convert.ToInt32(DbAccess.ExecuteScalar(sql, new { fieldValue = Convert.ToString(fieldValue) }));
                    if (count > 0)
                    {
                        isCheckError = true;
                        throw new Exception(string.Format("{0}【{1}】已经存在！", promptName, fieldValue));
                    }
                    else
                    {
                        isCheckError = false;
                    }
                }
                return isCheckError;
            }
            catch (Exception)
            {
                throw;
            }
        }


        #endregion

    }
}
