/*
 * A partial of the generic base service that holds shared helpers. It builds padded serial codes
 * from the current table maximum and turns parameter codes and data-ownership ids into display
 * names, reading `_caching` first and the database second. It builds SQL filter fragments and
 * paged query wrappers from string pieces, resolves the current user and staff id, and walks
 * department trees. It also stores messages, passes a JSON payload to a stored procedure and reads
 * localized text. The lookups fill the cache only when the database returns rows, so an empty
 * result is queried again on every call.
 */
using AgileObjects.AgileMapper;
using System;
using Zenrinex.Core.Model.Entity;
using SqlSugar;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http.Extensions;
using System.Threading.Tasks;
using Zenrinex.Core.DB.Dapper;
using Zenrinex.Core.Model.Models;
using System.Linq.Expressions;
using Zenrinex.Core.Base.IServices;
using Zenrinex.Core.Caches;
using Zenrinex.Core.Model;
using Microsoft.AspNetCore.Mvc;
using Zenrinex.Core.Helper;

namespace Zenrinex.Core.Services.BASE
{
    public partial class BaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> : IBaseServices<TEntity, TEntityDto, TInsertDto, TEditDto> where TEntity : class, new()
    {
        // 获取流水索引
        public async Task<string> GenerateContinuousSequence(string tableCode,string columnCode, string prefixTemp,int length=7, int tempLength=6)
        {
            // The catch only rethrows, so every exception, including the two raised below, reaches
            // the caller with its original stack.
            try
            {
                string resultStr = string.Empty;

                string sqlQuery = string.Empty;

                // The table and column names are joined straight into the SQL text, so they must
                // be plain identifiers that are valid against alias A.
                DbSelect dbSelect = new DbSelect(tableCode + " A", "A");
                dbSelect.IsInitDefaultValue = false;

                if (!string.IsNullOrEmpty(prefixTemp))
                {
                    // With a prefix, only the tempLength characters after the prefix are compared.
                    // For prefix "EMP" and tempLength 6 this is SUBSTRING(A.col,4,6). MAX compares
                    // text, so fixed-width zero padding keeps text order equal to numeric order.
                    dbSelect.Select("MAX(SUBSTRING(A."+ columnCode+","+(prefixTemp.Length+1).ToString()+","+tempLength.ToString()+"))");
                }
                else
                {
                    dbSelect.Select("MAX(A." + columnCode + ")");
                }

                if (!string.IsNullOrEmpty(prefixTemp))
                {
                    // Restricts the maximum to codes that start with the same prefix, so each
                    // prefix keeps its own counter.
                    dbSelect.Where("SUBSTRING(A." + columnCode + ",1," + prefixTemp.Length.ToString() + ")", " = ", prefixTemp);
                }

                // A row counts only if its full length equals length. With a prefix, callers pass
                // the prefix length plus tempLength (3 + 6 = 9 for "EMP") so that earlier
                // generated codes are found.
                dbSelect.Where("LEN(A." + columnCode + ")", "=", length);

                sqlQuery = dbSelect.GetSql();

                // Convert.ToString turns a null or DBNull scalar into an empty string, which the
                // next branch reads as "no rows yet".
                var serial = Convert.ToString(await Db.Ado.GetScalarAsync(sqlQuery));

                int temp = 0;

                // 判断是不是为空
                if (string.IsNullOrEmpty(serial))
                {
                    // No matching code exists, so numbering starts at 1. Prefix "EMP" with
                    // tempLength 6 gives "EMP000001".
                    resultStr = prefixTemp + Convert.ToString(1).PadLeft(tempLength, '0');
                }
                else
                {
                    // With a prefix, the scalar is only the numeric tail. Its width limit is
                    // tempLength, not length.
                    if (!string.IsNullOrEmpty(prefixTemp))
                    {
                        // 判断是不是为数值型
                        if (int.TryParse(serial, out temp))
                        {
                            // Example: the maximum tail "000041" parses to 41 and becomes 42,
                            // giving "EMP000042". A tail of 999999 becomes 1000000, whose 7 digits
                            // exceed 6, so the code throws.
                            temp += 1;
                            if (temp.ToString().Length > tempLength)
                            {
                                throw new Exception("自动生成字串长度已经超过设定长度!");
                            }
                        }
                        else
                        {
                            // A tail that int.TryParse rejects, such as letters or a value beyond
                            // the int range, stops numbering with an exception.
                            throw new Exception("表中的数据无法进行自动编号,请联系软件开发商!");
                        }

                        resultStr = prefixTemp + temp.ToString().PadLeft(tempLength, '0');
                    }
                    else
                    {
                        // 判断是不是为数值型
                        if (int.TryParse(serial, out temp))
                        {
                            // Without a prefix, the whole column value is the number. "0000123"
                            // becomes 124, and the width is checked against length.
                            temp += 1;
                            if (temp.ToString().Length > length)
                            {
                                throw new Exception("自动生成字串长度已经超过设定长度!");
                            }
                        }
                        else
                        {
                            throw new Exception("表中的数据无法进行自动编号,请联系软件开发商!");
                        }

                        // The padded result has no prefix. 124 with length 7 gives "0000124".
                        resultStr = temp.ToString().PadLeft(length, '0');
                    }
                  }

                return resultStr;
            }
            catch (Exception)
            {

                throw;
            }

        }
        /// <summary>
        /// 获取参数类型枚举值翻译
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<string> GetParaLabel(string key, string value)
        {
            // The label starts as the raw code, so a code with no matching detail is returned
            // unchanged.
            string label = value;
            if (UtilHelper.IsNullOrEmpty(value))
            {
                // An empty value yields null rather than the empty input.
                return null;
            }
            // The raw key is also the cache key used by GetParaList and GetParaLabel(int?). Their
            // queries list fewer type numbers, so the cached list may come from any of the three.
            List<Ghrs_ParaDetail> paraDetails = await _caching.GetAsync<List<Ghrs_ParaDetail>>(key);
            // A cached empty list counts as a miss, the same as no entry.
            if (paraDetails == null || (paraDetails != null && !paraDetails.Any()))
            {
                var sql = @"SELECT *
FROM Ghrs_ParaDetail
WHERE     ParaMasterId IN (SELECT ParaMasterId
                          FROM Ghrs_ParaMaster
                          WHERE     ParaMasterNo = @key
                                AND ParaTypeNo IN ('GhrStaff',
                                                   'GHRPara',
                                                   'Train',
                                                   'Resume',
                                                   'GHRAttend','Performance','Survey'))
      AND IsEnable = 1
ORDER BY SortNo ASC";
                // A null key is sent as an empty string. The query runs synchronously even though
                // the method is async.
                paraDetails = DbAccess.QueryList<Ghrs_ParaDetail>(sql, new { key = key ?? string.Empty });
                if (paraDetails.Any())
                {
                    // Only non-empty results are cached, so a key with no enabled details reaches
                    // the database every time.
                    await _caching.SetAsync(key, paraDetails);
                }
            }
            if (paraDetails.Any(x => x.ParaDetailNo == value))
            {
                // The query sorts by SortNo, so if codes repeat, the detail with the lowest SortNo
                // supplies the name.
                label = paraDetails.Where(x => x.ParaDetailNo == value).FirstOrDefault()?.ParaDetailName;
            }
            return label;

        }
        /// <summary>
        /// 获取参数值列表翻译
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<List<Ghrs_ParaDetail>> GetParaList(string key)
        {
            if (UtilHelper.IsNullOrEmpty(key))
            {
                // An empty key returns null. A key with no enabled details returns an empty list.
                return null;
            }
            List<Ghrs_ParaDetail> paraDetails = await _caching.GetAsync<List<Ghrs_ParaDetail>>(key);
            if (paraDetails == null || (paraDetails != null && !paraDetails.Any()))
            {
                var sql = @"SELECT *
FROM Ghrs_ParaDetail
WHERE     ParaMasterId IN (SELECT ParaMasterId
                          FROM Ghrs_ParaMaster
                          WHERE     ParaMasterNo = @key
                                AND ParaTypeNo IN ('GhrStaff',
                                                   'GHRPara',
                                                   'Train',
                                                   'Resume',
                                                   'GHRAttend'))
      AND IsEnable = 1
ORDER BY SortNo ASC";
                // Unlike GetParaLabel(string, string), a null key is passed through unchanged.
                paraDetails = DbAccess.QueryList<Ghrs_ParaDetail>(sql, new { key });
                if (paraDetails.Any())
                {
                    await _caching.SetAsync(key, paraDetails);
                }
            }
            return paraDetails;

        }
        /// <summary>
        /// 获取参数类型枚举值翻译
        /// </summary>
        /// <param name="ParaTypeNo"></param>
        /// <param name="ParaMasterNo"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<string> GetParaLabelListString(string ParaTypeNo,string ParaMasterNo, string value)
        {
            if (UtilHelper.IsNullOrEmpty(value))
            {
                return null;
            }
            // @value must be JSON array text. OPENJSON expands it, so '["01","03"]' matches detail
            // codes 01 and 03. Each name is translated by FLangKeyToValue with language 1.
            var sql = @"SELECT [dbo].[FLangKeyToValue](mkey,1,ParaDetailName) ParaDetailName
FROM Ghrs_ParaDetail
where IsEnable=1
  and ParaTypeNo = @ParaTypeNo
  and ParaMasterNo = @ParaMasterNo
  and ParaDetailNo in (select value from Openjson(@value))
ORDER BY SortNo ASC";
            var paraDetails = DbAccess.QueryList<Ghrs_ParaDetail>(sql, new { ParaTypeNo = ParaTypeNo ?? string.Empty, ParaMasterNo = ParaMasterNo ?? string.Empty, value });
            // Matched names are joined with commas in SortNo order. Codes with no enabled detail
            // are dropped, and no match at all gives an empty string.
            return string.Join(",", paraDetails.Select(o => o.ParaDetailName));
        }
        /// <summary>
        /// 获取参数类型枚举值翻译
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<string> GetParaLabel(int? id)
        {
            // The label starts empty, so an unmatched id returns "" instead of the input, unlike
            // the string overload.
            string label = string.Empty;
            if (UtilHelper.IsNullOrEmpty(id))
            {
                return null;
            }
            // The id is first mapped to its master number, which then serves as the cache key
            // shared with the code-based lookups.
            var ParaMasterNoSql = $@"SELECT ParaMasterNo
FROM Ghrs_ParaDetail
WHERE     ParaDetailId ='{id}'";
            var ParaMasterNo = DbAccess.ExecuteScalar(ParaMasterNoSql);
            // If the id has no detail row, the master number is null. UtilHelper.ObjToString then
            // converts it before it is used as the cache key.
            List<Ghrs_ParaDetail> paraDetails = await _caching.GetAsync<List<Ghrs_ParaDetail>>(UtilHelper.ObjToString(ParaMasterNo));
            if (paraDetails == null || (paraDetails != null && !paraDetails.Any()))
            {
                var sql = @"SELECT *
FROM Ghrs_ParaDetail
WHERE     ParaMasterId IN (SELECT ParaMasterId
                          FROM Ghrs_ParaMaster
                          WHERE     ParaMasterNo = @ParaMasterNo
                                AND ParaTypeNo IN ('GhrStaff',
                                                   'GHRPara',
                                                   'Train',
                                                   'Resume',
                                                   'GHRAttend'))
      AND IsEnable = 1
ORDER BY SortNo ASC";
                paraDetails = DbAccess.QueryList<Ghrs_ParaDetail>(sql, new { ParaMasterNo = UtilHelper.ObjToString(ParaMasterNo) ?? string.Empty });
                if (paraDetails.Any())
                {
                    await _caching.SetAsync(UtilHelper.ObjToString(ParaMasterNo), paraDetails);
                }
            }
            if (paraDetails.Any(x => x.ParaDetailId == id))
            {
                // Here details are matched by ParaDetailId, not by ParaDetailNo.
                label = paraDetails.Where(x => x.ParaDetailId == id).FirstOrDefault()?.ParaDetailName;
            }
            return label;

        }
        /// <summary>
        /// 获取数据归属名称
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<string> GetDataBelongName(int? id)
        {
            // Stays empty when the id is absent from a non-empty cached list.
            string label = string.Empty;
            if (id == null)
            {
                return null;
            }
            if (_caching != null)
            {
                // The whole Ghrs_DataBelong table is cached under the fixed key "DataBelong" and
                // searched in memory.
                List<Ghrs_DataBelong> dataBelongs = await _caching.GetAsync<List<Ghrs_DataBelong>>("DataBelong");
                if (dataBelongs == null || (dataBelongs != null && !dataBelongs.Any()))
                {
                    dataBelongs = await Db.Queryable<Ghrs_DataBelong>().ToListAsync();
                    if (dataBelongs.Any())
                    {

                        await _caching.SetAsync("DataBelong", dataBelongs);
                    }
                }
                if (dataBelongs.Any(x => x.DataBelongId == id))
                {
                    label = dataBelongs.Where(x => x.DataBelongId == id).FirstOrDefault()?.DataBelongName;
                }
            }
            else
            {
                // Without a cache, only the single name is queried.
                label = await Db.Queryable<Ghrs_DataBelong>().Where(x => x.DataBelongId == id).Select(x => x.DataBelongName).FirstAsync();
            }
            return label;
        }
        /// <summary>
        /// 处理查询条件 ...
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string DealConditions(string conditions, string name, string value)
        {
             // value is JSON with operationKey and columnValue. Each case appends " AND ..." to
             // conditions, so the caller's string must already hold a complete condition, such as
             // "1=1". An unknown operationKey returns conditions unchanged.
             JsonParam jsonParam = JsonHelper.JsonToObj<JsonParam>(value);
            switch (jsonParam.operationKey)
            {
                case "Include":
                    // Example: name "A.Name" with columnValue O'Neil appends " AND A.Name LIKE
                    // '%O''Neil%'". name goes in verbatim, and only the value is quote-escaped.
                    if (jsonParam.columnValue != null) conditions = conditions + " AND " + name + $" LIKE '%{ EscapeSqlValue(jsonParam.columnValue)}%'";
                    break;
                case "NotInclude":
                    if (jsonParam.columnValue != null) conditions = conditions + " AND " + name + $" NOT LIKE '%{ EscapeSqlValue(jsonParam.columnValue)}%'";
                    break;
                // The null tests need no columnValue, so it is ignored.
                case "IsNull":
                    conditions = conditions + " AND " + name + " IS NULL";
                    break;
                case "NotNull":
                    conditions = conditions + " AND " + name +" IS NOT NULL";
                    break;
                case "Equal":
                    // The comparison cases quote every value as a string literal. SQL Server then
                    // converts it to the column type, for example when comparing with a number or
                    // a date.
                    if (jsonParam.columnValue != null) conditions = conditions +$" AND {name} ='{EscapeSqlValue(jsonParam.columnValue)}'";
                    break;
                case "NotEqual":
                    if (jsonParam.columnValue != null) conditions = conditions + $" AND {name} !='{EscapeSqlValue(jsonParam.columnValue)}'";
                    break;
                case "GreaterOrEqual":
                    if (jsonParam.columnValue != null) conditions = conditions + $" AND {name} >='{EscapeSqlValue(jsonParam.columnValue)}'";
                    break;
                case "Greater":
                    if (jsonParam.columnValue != null) conditions = conditions + $" AND {name} >'{EscapeSqlValue(jsonParam.columnValue)}'";
                    break;
                case "LessOrEqual":
                    if (jsonParam.columnValue != null) conditions = conditions + $" AND {name} <='{EscapeSqlValue(jsonParam.columnValue)}'";
                    break;
                case "Less":
                    if (jsonParam.columnValue != null) conditions = conditions + $" AND {name} <'{EscapeSqlValue(jsonParam.columnValue)}'";
                    break;
                case "EqualAny":
                    if (jsonParam.columnValue != null)
                    {
                        // columnValue must itself be JSON array text of strings. ["1","2"] becomes
                        // IN ('1','2').
                        List<string> ids =JsonHelper.JsonToObj<List<string>>(jsonParam.columnValue.ToString());
                        conditions = conditions + $" AND {name} IN ({string.Join(",", ids.Select(id => "'" + EscapeSqlValue(id) + "'"))})";
                    }
                    break;
                case "NotEqualAny":
                    if (jsonParam.columnValue != null)
                    {
                        List<string> ids = JsonHelper.JsonToObj<List<string>>(jsonParam.columnValue.ToString());
                        // NOT IN never matches NULL, so the OR keeps rows where the column is
                        // NULL.
                        conditions = conditions + $" AND ({name} NOT IN ({string.Join(",", ids.Select(id => "'" + EscapeSqlValue(id) + "'"))}) OR {name} IS NULL)";
                    }
                    break;
                case "Range":
                    if (jsonParam.columnValue != null)
                    {
                        // Needs at least two elements. The first is taken as the start of a day by
                        // adding 00:00:00, and the second as the end of a day by adding 23:59:59,
                        // both inclusive.
                        List<string> ids = JsonHelper.JsonToObj<List<string>>(jsonParam.columnValue.ToString());
                        conditions = conditions + $" AND ({name}>='{EscapeSqlValue(ids[0])} 00:00:00' AND {name}<='{EscapeSqlValue(ids[1])} 23:59:59')";
                    }
                    break;
            }

            return conditions;
        }
        /// <summary>
        /// Doubles single quotes so a value stays inside its literal. A null value returns null,
        /// which interpolates as nothing.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
        /// <summary>
        /// 处理查询条件 ...
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string DealConditions1(string conditions, string name, string value)
        {
            // Same as DealConditions with the column qualified by alias A. Name becomes A.Name.
            return DealConditions(conditions, "A."+name, value);
        }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="sqlSelect">select语句</param>
        /// <param name="currentPage">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="sortField">排序字段</param>
        /// <returns></returns>
        public string GetQueryString(string sqlSelect, int? currentPage = null, int? pageSize = null, string sortField = null)
        {
            string queryString = string.Empty;

            // 根据排序以及分页数据组织查询语句 ...
            if (string.IsNullOrEmpty(sortField))
            {
                // Without a sort field, rows are numbered by ROW_ID, so sqlSelect must expose a
                // ROW_ID column. " WHERE 1=1 " is appended to it, so sqlSelect must end where a
                // WHERE clause may follow.
                queryString = "SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY ROW_ID) NUM " +
                                "FROM (SELECT * FROM (" + sqlSelect + " WHERE 1=1 ";
            }
            else if (!string.IsNullOrEmpty(sortField))
            {
                // With a sort field, no WHERE is added and sortField is used as the ORDER BY text
                // verbatim.
                queryString = "SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY " + sortField + ") NUM " +
                                "FROM (SELECT * FROM (" + sqlSelect + " ";
            }

            // Closes the three derived tables, named A, B and C, so the outer WHERE can filter on
            // the computed NUM.
            queryString += ") A ) B ) C";

            if (currentPage != null && pageSize != null)
            {
                // Pages are 1-based. Page 3 with size 20 keeps NUM > 40 and NUM <= 60. If either
                // value is null, every row is returned.
                queryString += " WHERE NUM <= " + (currentPage* pageSize) + " AND NUM >" + ((currentPage-1) * pageSize) +"";
            }

            return queryString;
        }
        /// <summary>
        /// 获取StaffId
        /// </summary>
        /// <returns></returns>
        public int? GetStaffId()
        {
            int? staffId = null;
            // Reads the staff id linked to the signed-in user, App.User.ID. A missing row or NULL
            // column becomes an empty string.
            string staffIdtmp = Convert.ToString( DbAccess.ExecuteScalar($@"SELECT UserStaffID FROM Ghrs_User WHERE UserId='{ App.User.ID }'"));
            if (!UtilHelper.IsNull(staffIdtmp))
            {
                // A text value that is not an integer makes Convert.ToInt32 throw.
                staffId = Convert.ToInt32(staffIdtmp);
            }
            return staffId;
        }
        /// <summary>
        /// 获取用户 
        /// </summary>
        /// <returns></returns>
        public async Task<Ghrs_User> GetUser()
        {
            // Loads the Ghrs_User row whose UserId equals App.User.ID.
            Ghrs_User ghrs_User = await Db.Queryable<Ghrs_User>().Where(x => x.UserId == App.User.ID).FirstAsync();
            return ghrs_User;
        }
        /// <summary>
        /// 递归单位部门
        /// </summary>
        /// <param name="depts"></param>
        /// <param name="childDepts"></param>
        /// <param name="dept"></param>
        public static void LoopToAppendChildren(List<Ghro_Dept> depts, List<Ghro_Dept> childDepts, Ghro_Dept dept)
        {
            // All direct children are appended before recursing into each one. The output
            // therefore lists a level of siblings, then the subtree of the first sibling, and so
            // on. The parent links must form a tree, because a department that is its own ancestor
            // recurses until the stack is exhausted.
            List<Ghro_Dept> subDepts = depts.Where(x => x.ParentDeptID == dept.DeptID).ToList();
            childDepts.AddRange(subDepts);
            foreach (Ghro_Dept subDept in subDepts)
            {
                LoopToAppendChildren(depts, childDepts, subDept);
            }
        }
        /// <summary>
        /// 获取当前部门以下的部门
        /// </summary>
        /// <returns></returns>
        public async Task<List<Ghro_Dept>> GetDeptList(List<Ghro_Dept> depts, int? deptId = null)
        {
            // depts must not be null. An empty list is replaced by every department in the table.
            if (!depts.Any())
            {
                depts = await Db.Queryable<Ghro_Dept>().ToListAsync();
            }
            if (!UtilHelper.IsNullOrEmpty(deptId))
            {
                // The result starts with the requested department itself, followed by all its
                // descendants.
                var dept = depts.Where(x => x.DeptID == deptId).FirstOrDefault();
                var  deptList =new List<Ghro_Dept>() { dept };
                LoopToAppendChildren(depts, deptList, dept);
                return deptList;
            }
            else
            {
                // With no deptId, the whole list is returned as given or as loaded.
                return depts;
            }
        }
        /// <summary>
        /// 获取公司简码
        /// </summary>
        /// <returns></returns>
        public async Task<string> QueryCompanyCode()
        {
            var sql = @"SELECT CompanySpecCode
                        FROM ghro_company
                        WHERE IsEnable = 1";
            // GetStringAsync yields the code from the first row returned, even if several
            // companies are enabled.
            return await Db.Ado.GetStringAsync(sql);
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="staffIds"></param>
        /// <param name="title"></param>
        /// /// <param name="content"></param>
        /// /// <param name="webUrl"></param>
        public async Task SendMessage(List<int> staffIds, string title, string content, string webUrl = null)
        {
            for (int i = 0; i < staffIds.Count; i++)
            {
                // Each recipient gets its own message text row. Its identity links the user row
                // inserted next, so the two inserts must stay in this order.
                int messageTextId = await Db.Insertable(new Ghrm_MessageText()
                {
                    GroupType = "Staff",
                    Title = title,
                    IsEnable = 1,
                    Content = content,
                    SortNo = 0,
                    IsDefault = 0,
                    WEBUrl = webUrl,
                    Tag = "Resume",
                    JumpType = webUrl == null ? "text" : "link"
                }).ExecuteReturnIdentityAsync();
                await Db.Insertable(new Ghrm_MessageUser()
                {
                    MessageTextID = messageTextId,
                    IsEnable = 1,
                    ReadStatus = 0,
                    SenderStaffID = 0,
                    ReceiveStaffID = staffIds[i],
                    SortNo = 0,
                    IsDefault = 0,
                }).ExecuteReturnIdentityAsync();
            }
            //企业微信消息
            await SendQYWechateMessage(staffIds, title, content);
        }
        /// <summary>
        /// 企业微消息
        /// </summary>
        /// <param name="staffIds"></param>
        /// <param name="title"></param>
        /// /// <param name="content"></param>
        /// /// <param name="webUrl"></param>
        public async Task SendQYWechateMessage(List<int> staffIds, string title, string content, string webUrl = null)
        {
            //Resume模块 Resume
            var sql = $@"Declare @Json nvarchar(max) = ''
  set @Json = (select @title title,                
             'text' msgtype,                
             @content + '\n请至【GHR人力资源系统-招聘】下查看' [description]  ,
             'Re'+(select Top 1 ParameterValue from  Ghrs_Parameter where ParameterNo='GHRURL')+'/appOauth.html?jumpPage='+'F_APP_message/msgGroupList' url,
             'GHR' picurl,                
             '' htmlStr,                
              '{string.Join(',', staffIds)}' toStaffIDs   
                 for json path)
 -- select @Json 
  exec [dbo].[PS_CreateWorkwxMsg] @Json,'Resume'";
            // Title and content are bound as parameters, while the staff ids are joined into one
            // comma-separated literal inside the JSON. FOR JSON PATH builds the object, and the
            // procedure receives it with the tag 'Resume'.
            await Db.Ado.ExecuteCommandAsync(sql, new SugarParameter("@title", title ?? string.Empty), new SugarParameter("@content", content ?? string.Empty));
        }
        /// <summary>
        /// 根据key获取大字段的语言值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="langId"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public async Task< string> QueryLangValue(string key, int? langId, string defaultValue)
        {
            // The third argument to FLangKeyToValue is null, so the fallback is handled here in C#
            // rather than in SQL.
            var sql = "select [dbo].[FLangKeyToValue](@key,@langId,null)";
            var result = await Db.Ado.GetStringAsync(sql, new SugarParameter("@key", key ?? string.Empty), new SugarParameter("@langId", langId));
            // An empty or null translation falls back to defaultValue.
            if (UtilHelper.IsNullOrEmpty(result))
            {
                result = defaultValue;
            }
            return result;
        }
        public async Task<string> QueryLangValue(string key,  string defaultValue)
        {
            // Uses the service's current LangId.
            return await QueryLangValue(key, LangId, defaultValue);
        }
        public async Task<string> QueryLangValue(string key, string defaultValue, object arg0)
        {
            // The localized text, or defaultValue, is a format string. "{0} rows" with arg0 5
            // gives "5 rows".
            return string.Format(await QueryLangValue(key, LangId, defaultValue), arg0);
        }
        public async Task<string> QueryLangValue(string key, string defaultValue, object arg0, object arg1)
        {
            // Same as above with two placeholders, {0} and {1}.
            return string.Format(await QueryLangValue(key, LangId, defaultValue), arg0, arg1);
        }
        public async Task<string> QueryLangValue(string key, string defaultValue, object arg0, object arg1,object arg2)
        {
            // Same as above with three placeholders, {0} to {2}.
            return string.Format(await QueryLangValue(key, LangId, defaultValue), arg0, arg1,arg2);
        }
    }
}
