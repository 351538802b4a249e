/*
 * Serves the mobile Live analysis endpoints. The card, card-list and frame endpoints all follow
 * the same path: validate their parameters, check theme access through IsHaveThemeRight, build a
 * card config and the matching card service, and wrap the result in DefaultApiDecorater. The theme
 * endpoints combine analysis-theme records with a per-user dictionary, stored under one fixed
 * config key, that maps theme id to order and hide state. GetMyThemeList, ChangeThemeOrder and
 * ChangeThemeVisible all read and write that dictionary. SubscribeThemes edits the theme's
 * subscribe and unsubscribe entry rows through a form view and then saves them.
 */
using Kingdee.BOS;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Mobile.Web.KDMA;
using Kingdee.BOS.ServiceHelper;
using Kingdee.K3.Core.Mobile.Objects;
using Kingdee.K3.Core.Mobile.Utils;
using Kingdee.K3.Mobile.Live.Core.CardModel.BillListCard;
using Kingdee.K3.Mobile.Live.Core.CardModel.ReportCard;
using Kingdee.K3.Mobile.Live.Core.CardModel.ThemeCard;
using Kingdee.K3.Mobile.Live.Core.Config;
using Kingdee.K3.Mobile.Live.Core.Enums;
using Kingdee.K3.Mobile.Live.Core.Objects;
using Kingdee.K3.Mobile.Live.Core.Services;
using Kingdee.K3.Mobile.Live.WebApi.ServicesStub.Decorate;
using Kingdee.K3.Mobile.Live.Core.Params;
using Kingdee.K3.Mobile.Live.Core.Helper;
using Kingdee.K3.Mobile.ServiceHelper;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using System.Linq;

namespace Kingdee.K3.Mobile.Live.WebApi.ServicesStub
{
    /// <summary>
    /// 移动端分析Live服务
    /// </summary>
    public class LiveService4Mobile : KDMABaseService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="webContext">http上下文</param>
        public LiveService4Mobile(Context context, System.Web.HttpContext webContext) : base(context, webContext)
        {
        }

        /// <summary>
        /// 获取全局配置
        /// </summary>
        /// <returns></returns>
        public Kingdee.BOS.JSON.JSONObject GetGlobalConfig()
        {
            // Returns one "area" value made by joining the context's area cache key, the current
            // user id and a fixed suffix with underscores. For example, cache key "A" and user 100
            // give "A_100_Galaxy_Live".
            Kingdee.BOS.JSON.JSONObject rst = new BOS.JSON.JSONObject();

            rst["area"] = string.Format("{0}_{1}_{2}", Context.GetAreaCacheKey(), Context.UserId, "Galaxy_Live");
            return rst;
        }

        /// <summary>
        /// 测试
        /// </summary>
        /// <returns></returns>
        public DefaultApiDecorater Test()
        {
            // Always throws. It builds a parameter-missing LiveException only to take its code and
            // message, then rethrows them as a user-friendly exception, so no value is ever
            // returned.
            LiveException liveException = new LiveException(ErrorCode.Paramateres_Null, new string[] { "cardId,themeId" });
            throw new KDUserFriendlyException((int)liveException.LiveErrorCode, liveException.Message);
        }

        /// <summary>
        /// 获取卡片
        /// </summary>
        /// <param name="requestParams">报表卡片查询参数</param>
        /// <returns></returns>
        public DefaultApiDecorater GetCard(ReportCardQueryParams requestParams)
        {
            // Every failure leaves as a KDUserFriendlyException. A LiveException keeps its own
            // error code, and any other exception becomes System_Error with the original message.
            try
            {
                if (requestParams == null)
                {
                    throw new LiveException(ErrorCode.Interface_Param_Null);
                }

                // Only CardId is required here. An empty or non-numeric ThemeId is not rejected at
                // this point; it fails the TryParse inside IsHaveThemeRight and reaches the client
                // as a permission failure.
                if (string.IsNullOrEmpty(requestParams.CardId))
                {
                    throw new LiveException(ErrorCode.Paramateres_Null, new string[] { "cardId,themeId" });
                }
                // Passing true makes the check also require that the card appears among the
                // theme's card entries, not only that the user can see the theme.
                if (!IsHaveThemeRight(requestParams.ThemeId, requestParams.CardId, true))
                {
                    throw new LiveException(ErrorCode.VetifyPermissionFailed);
                }
                // The card config is loaded from the card id alone. Its CartTitle, not the fetched
                // card data, supplies the title of the response.
                ReportCardConfig cardConfig = new ReportCardConfig(requestParams.CardId, Context, false);

                // The service is set up the same way as in GetCardSimple except for the final
                // flag, which is true here and false there.
                LiveReportCardService<LiveReportCard, LiveReportData>
                    reportCardService = new LiveReportCardService<LiveReportCard, LiveReportData>
                    (Context, cardConfig, requestParams, false, true);


                // All data retrieval and shaping happen inside the service. This method only wraps
                // the card it returns.
                LiveReportCard liveReportCard = reportCardService.GetCardData();

                return new DefaultApiDecorater(liveReportCard, cardConfig.CartTitle);
            }
            catch (LiveException ex)
            {
                throw new KDUserFriendlyException((int)ex.LiveErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                throw new KDUserFriendlyException((int)ErrorCode.System_Error, ex.Message);
            }
        }

          /// <summary>
          /// 获取卡片(简单) 只要报表单返回之前台进行LIVE内存缓存 不保存卡片静态表
          /// </summary>
          /// <param name="requestParams">报表卡片查询参数</param>
          /// <returns></returns>
          public DefaultApiDecorater GetCardSimple(ReportCardQueryParams requestParams)
          {
              // Uses the same error mapping as GetCard: LiveException codes pass through, and
              // anything else becomes System_Error.
              try
              {
                  if (requestParams == null)
                  {
                      throw new LiveException(ErrorCode.Interface_Param_Null);
                  }

                  // Unlike GetCard, an empty ThemeId is rejected here with a parameter error
                  // before the right check, so the client gets Paramateres_Null rather than
                  // VetifyPermissionFailed.
                  if (string.IsNullOrEmpty(requestParams.CardId) || string.IsNullOrEmpty(requestParams.ThemeId))
                  {
                      throw new LiveException(ErrorCode.Paramateres_Null, new string[] { "cardId,themeId" });
                  }
                  if (!IsHaveThemeRight(requestParams.ThemeId, requestParams.CardId, true))
                  {
                      throw new LiveException(ErrorCode.VetifyPermissionFailed);
                  }
                  ReportCardConfig cardConfig = new ReportCardConfig(requestParams.CardId, Context, false);

                  // The false in the final position is the only setup difference from GetCard.
                  LiveReportCardService<LiveReportCard, LiveReportData>
                      reportCardService = new LiveReportCardService<LiveReportCard, LiveReportData>
                      (Context, cardConfig, requestParams, false, false);


                  LiveReportCard liveReportCard = reportCardService.GetCardData();

                  return new DefaultApiDecorater(liveReportCard, cardConfig.CartTitle);
              }
              catch (LiveException ex)
              {
                  throw new KDUserFriendlyException((int)ex.LiveErrorCode, ex.Message);
              }
              catch (Exception ex)
              {
                  throw new KDUserFriendlyException((int)ErrorCode.System_Error, ex.Message);
              }
          }
        /// <summary>
        /// 获取卡片列表
        /// </summary>
        /// <param name="themeId">主题Id</param>
        /// <returns></returns>
        public DefaultApiDecorater GetCardList(string themeId)
        {
            try
            {
              
                // A null or empty theme id gives a parameter error that names themeId.
                if (String.IsNullOrEmpty(themeId))
                {
                    throw new LiveException(ErrorCode.Paramateres_Null, new string[] { "themeId" });
                }
                // With isValideCard false, the card id is ignored, so only the theme's visibility
                // to the current user is checked.
                if (!IsHaveThemeRight(themeId, "", false))
                {
                    throw new LiveException(ErrorCode.VetifyPermissionFailed);
                }
                // The theme service needs only the context and the theme id to build the theme's
                // card list.
                LiveThemeCardService<LiveThemeCard, LiveThemeData>
                    themeCardService = new LiveThemeCardService<LiveThemeCard, LiveThemeData>
                    (Context, themeId);

                LiveThemeCard liveThemeCards = themeCardService.GetCardData();
                return new DefaultApiDecorater(liveThemeCards);
            }
            catch (LiveException ex)
            {
                throw new KDUserFriendlyException((int)ex.LiveErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                throw new KDUserFriendlyException((int)ErrorCode.System_Error, ex.Message);
            }
        }

        /// <summary>
        /// 获取卡片列表框子服务
        /// </summary>
        /// <param name="themeId">主题Id</param>
        /// <returns></returns>
        public DefaultApiDecorater GetCardListFrame(string themeId)
        {
            try
            {
                if (String.IsNullOrEmpty(themeId))
                {
                    throw new LiveException(ErrorCode.Paramateres_Null, new string[] { "themeId" });
                }
                if (!IsHaveThemeRight(themeId, "", false))
                {
                    throw new LiveException(ErrorCode.VetifyPermissionFailed);
                }
                // Uses the frame variant of the theme service with the same arguments. Its
                // validation and error mapping match GetCardList.
                LiveThemeCardFrameService<LiveThemeCard, LiveThemeData>
                    themeCardService = new LiveThemeCardFrameService<LiveThemeCard, LiveThemeData>
                    (Context, themeId);

                LiveThemeCard liveThemeCards = themeCardService.GetCardData();

                return new DefaultApiDecorater(liveThemeCards);
            }
            catch (LiveException ex)
            {
                throw new KDUserFriendlyException((int)ex.LiveErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                throw new KDUserFriendlyException((int)ErrorCode.System_Error, ex.Message);
            }
        }

        /// <summary>
        /// 获取卡片框子服务
        /// </summary>
        /// <param name="themeId">主题Id</param>
        /// <param name="cardId">卡片Id</param>
        /// <returns></returns>
        public DefaultApiDecorater GetCardFrame(string themeId, string cardId)
        {
            try
            {
                // Both ids must be present. Either one missing gives a single parameter error that
                // names both.
                if (String.IsNullOrEmpty(themeId) || String.IsNullOrEmpty(cardId))
                {
                    throw new LiveException(ErrorCode.Paramateres_Null, new string[] { "themeId,cardId" });
                }
                // Checks both the theme right and that the card belongs to the theme.
                if (!IsHaveThemeRight(themeId, cardId, true))
                {
                    throw new LiveException(ErrorCode.VetifyPermissionFailed);
                }
                ReportCardConfig cardConfig = new ReportCardConfig(cardId, Context, false);

                // The frame service is built from the card config alone, with no context or query
                // parameters, unlike the full report card service.
                LiveReportCardFrameService<LiveReportCard, LiveReportData> reportCardFrameService = new LiveReportCardFrameService<LiveReportCard, LiveReportData>(cardConfig);

                LiveReportCard liveReportCard = reportCardFrameService.GetCardData();

                return new DefaultApiDecorater(liveReportCard, cardConfig.CartTitle);
            }
            catch (LiveException ex)
            {
                throw new KDUserFriendlyException((int)ex.LiveErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                throw new KDUserFriendlyException((int)ErrorCode.System_Error, ex.Message);
            }
        }

        /// <summary>
        /// 获取数据列表
        /// </summary>
        /// <param name="requestParams">数据列表卡片查询参数</param>
        /// <returns></returns>
        public DefaultApiDecorater GetBillList(BillListCardQueryParams requestParams)
        {
            try
            {
                if (requestParams == null)
                {
                    throw new LiveException(ErrorCode.Interface_Param_Null);
                }
                // A null request or an empty card id gives an early parameter error before any
                // config is loaded.
                if (string.IsNullOrEmpty(requestParams.CardId))
                {
                    throw new LiveException(ErrorCode.Paramateres_Null, new string[] { "cardId" });
                }

                // The same card config type used by the report card endpoints is passed to the
                // bill-list service together with the request.
                ReportCardConfig cardConfig = new ReportCardConfig(requestParams.CardId, Context, false);

                LiveBillListCardService<LiveBillListCard, LiveBillListData>
                    billListService = new LiveBillListCardService<LiveBillListCard, LiveBillListData>
                    (Context, cardConfig, requestParams);

                LiveBillListCard liveBillCard = billListService.GetCardData();
                return new DefaultApiDecorater(liveBillCard, cardConfig.CartTitle);
            }
            catch (LiveException ex)
            {
                throw new KDUserFriendlyException((int)ex.LiveErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                throw new KDUserFriendlyException((int)ErrorCode.System_Error, ex.Message);
            }

        }


        /// <summary>
        /// 获取我的主题列表
        /// </summary>
        /// <returns></returns>
        public List<ThemeOutput> GetMyThemeList()
        {
            // Collects the themes the user still follows, before any ordering is applied.
            List<ThemeInfo> themes = new List<ThemeInfo>();
            // Per-user theme settings live in a dictionary from theme id to ThemeUserConfig under
            // this fixed key. ChangeThemeOrder and ChangeThemeVisible read and write the same key.
            var userConfig = CommonServiceHelper.GetMobileUserConfig<Dictionary<long, ThemeUserConfig>>(Context, "DD67C879-B4B5-4D52-9579-699D35A5A97C");

            // When no config exists yet, an empty one for the current user is built in memory.
            // Later lookups and the background save then work on a non-null dictionary; nothing is
            // stored unless the queued task decides to save.
            if (userConfig == null || userConfig.Value == null)
            {
                userConfig = new MobileConfig<Dictionary<long, ThemeUserConfig>>()
                {
                    Key = "DD67C879-B4B5-4D52-9579-699D35A5A97C",
                    UserId = Context.UserId,
                    Value = new Dictionary<long, ThemeUserConfig>()
                    {
                    }
                };
            }
            Dictionary<long, ThemeUserConfig> themeConfigs = userConfig.Value;

            // Loads approved, in-use theme records with data permissions applied and no further
            // filter, so every such theme is examined below.
            QueryBuilderParemeter para = new QueryBuilderParemeter()
            {
                FormId = "LIVE_AnalysisTheme",
                IsShowApproved = true,
                IsShowUsed = true,
                RequiresDataPermission = true,
            };
            var metaData = FormMetaDataCache.GetCachedFormMetaData(Context, "LIVE_AnalysisTheme");
            var dataObject = BusinessDataServiceHelper.Load(Context, metaData.BusinessInfo.GetDynamicObjectType(), para);
            foreach (var item in dataObject)
            {
                // Each entry collection becomes a dictionary keyed by user id. ToDictionary throws
                // if the same user id appears twice in one collection, and that exception is not
                // caught in this method.
                Dictionary<long, DynamicObject> unsubscribeUserEntry = item.GetPropertyValue<DynamicObjectCollection>("UnsubscribeUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("UnSubscribeUserId_Id", 0), y => y);
                // A theme the current user has unsubscribed from is skipped entirely, whatever
                // allocate or subscribe rows it also has.
                if (!unsubscribeUserEntry.ContainsKey(Context.UserId))
                {
                    ThemeInfo info = new ThemeInfo()
                    {
                        Id = item.GetPropertyValue<long>("Id", 0),
                        Number = item.GetPropertyValue<string>("Number", null),
                        ContainCardNumber = item.GetPropertyValue<DynamicObjectCollection>("AnalysisThemeEntry", null).Count,
                        Title = item.GetPropertyValue<string>("Name", null),
                        Public = item.GetPropertyValue<bool>("Public", false)
                    };
                    // The saved order, hide flag and hide time override the ThemeInfo defaults
                    // only when the user already has a config for this theme.
                    if (themeConfigs.ContainsKey(info.Id))
                    {
                        ThemeUserConfig config = themeConfigs[info.Id];
                        info.Order = config.Order;
                        info.Hide = config.Hide;
                        info.HideTime = config.HideTime;
                    }
                    // The allocation date is taken only when the current user has an allocate row.
                    Dictionary<long, DynamicObject> allocateUserEntry = item.GetPropertyValue<DynamicObjectCollection>("AllocateUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("AllocateUserId_Id", 0), y => y);
                    if (allocateUserEntry.ContainsKey(Context.UserId))
                    {
                        info.AllocateUserTime = allocateUserEntry[Context.UserId].GetPropertyValue<DateTime>("AllocateUserDate", default(DateTime));

                    }
                    Dictionary<long, DynamicObject> subscribeUserEntry = item.GetPropertyValue<DynamicObjectCollection>("SubscribeUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("SubscribeUserId_Id", 0), y => y);
                    // A subscribe time is recorded only for public themes. A subscribe row on a
                    // private theme is ignored here.
                    if (subscribeUserEntry.ContainsKey(Context.UserId) && info.Public)
                    {
                        info.SubscribeTime = subscribeUserEntry[Context.UserId].GetPropertyValue<DateTime>("SubscribeUserDate", default(DateTime));
                    }
                    // Only themes whose info.Subscribe is true reach the list, and the subscriber
                    // count is computed only for them.
                    if (info.Subscribe)
                    {
                        // Public themes count the union of allocated and subscribed users minus
                        // unsubscribed users; private themes count allocated users minus
                        // unsubscribed users. For example, allocated {1,2}, subscribed {2,3} and
                        // unsubscribed {1} give 2 for a public theme and 1 for a private one.
                        info.SubscribeNumber = info.Public ? allocateUserEntry.Keys.Union(subscribeUserEntry.Keys)
                        .Except(unsubscribeUserEntry.Keys).Count() : allocateUserEntry.Keys.Except(unsubscribeUserEntry.Keys).Count();

                        themes.Add(info);
                    }
                }
            }

            #region 主题排序
            List<ThemeInfo> seqThemes = new List<ThemeInfo>();
            // Sorting by Number first gives a baseline. The later OrderBy calls are stable, so
            // ties within each group keep number order.
            themes = themes.OrderBy(x => x.Number).ToList();
            // Themes are gathered in three groups. First come visible themes with a saved order,
            // sorted by it; an Order of -1 counts as no saved position. Next come visible themes
            // without one, sorted by OrderTime. Last come hidden themes, sorted by hide time, so
            // hidden themes always end up at the end.
            seqThemes.AddRange(themes.Where(x => x.Order != -1 && !x.Hide).OrderBy(x => x.Order));
            seqThemes.AddRange(themes.Where(x => x.Order == -1 && !x.Hide).OrderBy(x => x.OrderTime));
            seqThemes.AddRange(themes.Where(x => x.Hide).OrderBy(x => x.HideTime));
            // Renumbers from 1 so the order is contiguous. For example, saved orders 2 and 5
            // followed by one unordered theme become 1, 2 and 3.
            for (int i = 0; i < seqThemes.Count; i++)
            {
                seqThemes[i].Order = i + 1;
            }
            // The config write is queued on a background worker. The response does not wait for
            // it, and the returned list does not depend on whether the save succeeds.
            MainWorker.AddToQueueTask<bool>(() =>
                   {
                       Dictionary<long, ThemeInfo> dataThemes = seqThemes.ToDictionary(x => x.Id, y => y);
                       bool isSubmit = false;
                       // Configs for themes no longer in the list are dropped, whether the theme
                       // was unsubscribed, hidden by the filters or removed.
                       List<long> deleteThemeIds = themeConfigs.Keys.Except(dataThemes.Keys).ToList();
                       if (deleteThemeIds.Count > 0)
                       {
                           deleteThemeIds.ForEach(x => themeConfigs.Remove(x));
                           isSubmit = true;
                       }
                       // A listed theme without a config also forces a save. When nothing was
                       // added or removed, the stored orders stay as they are even if the
                       // renumbering above changed them.
                       if (dataThemes.Keys.Except(themeConfigs.Keys).Any())
                       {
                           isSubmit = true;
                       }
                       if (!isSubmit)
                       {
                           return true;
                       }
                       // Rewrites each listed theme's stored order to its position in seqThemes
                       // and creates configs for new themes. An existing config object is reused,
                       // so its hide state is kept.
                       for (int i = 0; i < seqThemes.Count; i++)
                       {
                           ThemeInfo theme = seqThemes[i];
                           ThemeUserConfig config = themeConfigs.ContainsKey(theme.Id) ? themeConfigs[theme.Id] : new ThemeUserConfig();
                           config.ThemeId = theme.Id;
                           config.Order = i + 1;
                           themeConfigs[theme.Id] = config;
                       }

                       // themeConfigs is the same dictionary as userConfig.Value, so the edits
                       // above are what gets persisted.
                       return CommonServiceHelper.SetMobileUserConfig<Dictionary<long, ThemeUserConfig>>(Context, userConfig);
                   }, null, Context);
            // The output flips Hide into IsShow and leaves out the internal order and time fields.
            return seqThemes.Select(x => new ThemeOutput()
            {
                Id = x.Id,
                Title = x.Title,
                ContainCardNumber = x.ContainCardNumber,
                SubscribeNumber = x.SubscribeNumber,
                IsShow = !x.Hide
            }).ToList();
            #endregion
        }

        /// <summary>
        /// 调整主题 顺序
        /// </summary>
        /// <param name="themeId">调整的主题id</param>
        /// <param name="direction">移动方向</param>
        /// <param name="number">移动数量</param>
        /// <returns></returns>
        public bool ChangeThemeOrder(long themeId, LiveEnums.MoveDirection direction, int number)
        {
            // Reads the same per-user theme dictionary that GetMyThemeList maintains.
            var userConfig = CommonServiceHelper.GetMobileUserConfig<Dictionary<long, ThemeUserConfig>>(Context, "DD67C879-B4B5-4D52-9579-699D35A5A97C");
            if (userConfig == null || userConfig.Value == null)
            {
                userConfig = new MobileConfig<Dictionary<long, ThemeUserConfig>>()
                {
                    Key = "DD67C879-B4B5-4D52-9579-699D35A5A97C",
                    UserId = Context.UserId,
                    Value = new Dictionary<long, ThemeUserConfig>()
                    {
                    }
                };
                // With no stored config, the moved theme becomes the only entry at order 1, and
                // direction and number are ignored.
                userConfig.Value[themeId] = new ThemeUserConfig()
                {
                    Order = 1
                };
            }
            else if (userConfig.Value.ContainsKey(themeId))
            {
                // The position list is rebuilt from stored configs only, so themes without a
                // config are not counted when the move limit is checked.
                List<long> themeIds = userConfig.Value.OrderBy(x => x.Value.Order).Select(x => x.Key).ToList();
                int index = themeIds.IndexOf(themeId);
                // This is the furthest the theme may move: to the left, its index; to the right,
                // the number of themes after it. For example, 5 themes with the target at index 1
                // allow 1 step left or 3 steps right.
                int moveMax = direction == LiveEnums.MoveDirection.Left ? index : themeIds.Count - index - 1;
                if (number > moveMax)
                {
                    // Asking for more steps than allowed fails with code 104, and nothing is
                    // saved.
                    throw new KDUserFriendlyException(104, "移动数量不能超过当前可移动的数量，请检查。");
                }
                // After removing the theme, inserting it at index minus number (left) or index
                // plus number (right) puts it exactly number slots away. For example, [A,B,C,D]
                // with C moved left by 2 gives [C,A,B,D].
                themeIds.Remove(themeId);
                themeIds.Insert(direction == LiveEnums.MoveDirection.Left ? Math.Abs(index - number) : index + number, themeId);

                // Renumbers every stored theme 1..n in the new list order, so gaps in earlier
                // orders disappear.
                for (int i = 0; i < themeIds.Count; i++)
                {
                    long id = themeIds[i];
                    userConfig.Value[id].Order = i + 1;
                }
            }
            else
            {
                // A theme missing from an existing config is only logged. The unchanged config is
                // still saved, and the method returns that save's result.
                Logger.Error("LiveService4Mobile", string.Format("修改主题排序异常，主题Id：{0}", themeId), null);
            }

            return CommonServiceHelper.SetMobileUserConfig<Dictionary<long, ThemeUserConfig>>(Context, userConfig);
        }

        /// <summary>
        /// 调整主题 可见性（是否显示在首页）
        /// </summary>
        /// <param name="themeId">主题Id</param>
        /// <param name="isShow">是否显示在首页</param>
        /// <returns></returns>
        public bool ChangeThemeVisible(long themeId, bool isShow)
        {
            var userConfig = CommonServiceHelper.GetMobileUserConfig<Dictionary<long, ThemeUserConfig>>(Context, "DD67C879-B4B5-4D52-9579-699D35A5A97C");
            if (userConfig == null || userConfig.Value == null)
            {
                userConfig = new MobileConfig<Dictionary<long, ThemeUserConfig>>()
                {
                    Key = "DD67C879-B4B5-4D52-9579-699D35A5A97C",
                    UserId = Context.UserId,
                    Value = new Dictionary<long, ThemeUserConfig>()
                    {
                    }
                };
            }
            // Reuses the stored config object when one exists, so any changes to it also apply to
            // the dictionary before the save.
            ThemeUserConfig config = userConfig.Value.ContainsKey(themeId) ? userConfig.Value[themeId] : new ThemeUserConfig();

            config.ThemeId = themeId;
            config.Hide = !isShow;
            // Hiding stamps the current server time and moves the theme after every stored order,
            // hidden or not, including the theme's own. For example, stored orders 1, 2 and 5 give
            // 6.
            if (config.Hide)
            {
                config.HideTime = TimeServiceHelper.GetSystemDateTime(Context);
                config.Order = userConfig.Value.Values.Count > 0 ? userConfig.Value.Values.Max(x => x.Order) + 1 : 1;
            }
            else
            {
                config.HideTime = null;
                // Showing puts the theme after the highest order among visible configs, or at 1
                // when none are visible. A stored config was already marked visible above, so its
                // own old order counts: visible 1 and 3 plus this theme's old 4 give 5.
                config.Order = userConfig.Value.Values.Count > 0 ? userConfig.Value.Values.Where(x => !x.Hide).Select(x => x.Order).DefaultIfEmpty(0).Max() + 1 : 1;
            }

            // A new config is added here. An existing one is the same object, so this assignment
            // leaves it in place.
            userConfig.Value[themeId] = config;

            return CommonServiceHelper.SetMobileUserConfig<Dictionary<long, ThemeUserConfig>>(Context, userConfig);
        }

        /// <summary>
        /// 获取(系统预置)主题商店
        /// </summary>
        /// <param name="themeType">主题类型</param>
        /// <returns></returns>
        public List<ThemeStoreOutput> GetThemeStore(LiveEnums.ThemeType themeType)
        {
            List<ThemeStoreOutput> themes = new List<ThemeStoreOutput>();
            // Limits the result to public themes whose preset flag matches the requested type.
            // SystemTheme maps to "1", and every other type maps to "0".
            QueryBuilderParemeter para = new QueryBuilderParemeter()
            {
                FormId = "LIVE_AnalysisTheme",
                IsShowApproved = true,
                IsShowUsed = true,
                RequiresDataPermission = true,
                FilterClauseWihtKey = " FPublic = '1' AND FIsSysPreset = @FIsSysPreset "
            };
            // The flag is passed as a string parameter, not concatenated into the filter text.
            para.SqlParams.Add(new SqlParam("@FIsSysPreset", KDDbType.String, themeType == LiveEnums.ThemeType.SystemTheme ? "1" : "0"));
            var metaData = FormMetaDataCache.GetCachedFormMetaData(Context, "LIVE_AnalysisTheme");
            var dataObject = BusinessDataServiceHelper.Load(Context, metaData.BusinessInfo.GetDynamicObjectType(), para);

            foreach (var item in dataObject)
            {
                ThemeStoreOutput theme = new ThemeStoreOutput()
                {
                    Id = item.GetPropertyValue<long>("Id", 0),
                    Number = item.GetPropertyValue<string>("Number", null),
                    ContainCardNumber = item.GetPropertyValue<DynamicObjectCollection>("AnalysisThemeEntry", null).Count,
                    Title = item.GetPropertyValue<string>("Name", null),
                    Describe = item.GetPropertyValue<string>("Description", null),
                    CreateBy = item.GetChildPropertyValue<string>("CreatorId", "Name", null)
                };
                // Subscription state is resolved in the order allocate, subscribe, unsubscribe, so
                // an unsubscribe row wins over both. For example, a user who is both allocated and
                // unsubscribed gets false.
                bool isSubscribe = false;
                Dictionary<long, DynamicObject> allocateUserEntry = item.GetPropertyValue<DynamicObjectCollection>("AllocateUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("AllocateUserId_Id", 0), y => y);
                if (allocateUserEntry.ContainsKey(Context.UserId))
                {
                    isSubscribe = true;
                }
                Dictionary<long, DynamicObject> subscribeUserEntry = item.GetPropertyValue<DynamicObjectCollection>("SubscribeUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("SubscribeUserId_Id", 0), y => y);
                if (subscribeUserEntry.ContainsKey(Context.UserId))
                {
                    isSubscribe = true;
                }
                Dictionary<long, DynamicObject> unsubscribeUserEntry = item.GetPropertyValue<DynamicObjectCollection>("UnsubscribeUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("UnSubscribeUserId_Id", 0), y => y);
                if (unsubscribeUserEntry.ContainsKey(Context.UserId))
                {
                    isSubscribe = false;
                }
                theme.IsSubscribe = isSubscribe;
                // The count always uses the public-theme formula, which matches the public-only
                // filter above.
                theme.SubscribeNumber = allocateUserEntry.Keys.Union(subscribeUserEntry.Keys).Except(unsubscribeUserEntry.Keys).Count();


                themes.Add(theme);
            }
            // The most-subscribed themes come first, and ties are broken by theme number.
            return themes.OrderByDescending(x => x.SubscribeNumber).ThenBy(x => x.Number).ToList();
        }

        /// <summary>
        /// 订阅/取消订阅主题
        /// </summary>
        /// <param name="themeId">主题Id</param>
        /// <param name="isSubscribe">订阅方向 ture为订阅，false为取消订阅</param>
        /// <returns></returns>
        public ThemeStoreOutput SubscribeThemes(long themeId, bool isSubscribe)
        {
            var metaData = FormMetaDataCache.GetCachedFormMetaData(Context, "LIVE_AnalysisTheme");
            // The view is opened and its network control committed before the try. The finally
            // then closes the view on every exit, including the private-theme rejection and a
            // failed save.
            IDynamicFormView view = OpenWebView(Context, metaData, themeId);
            ((IBillView)view).CommitNetworkCtrl();

            try
            {

                DynamicObject model = view.Model.DataObject;
                // A non-public theme fails with code 104 before any entry row is touched.
                if (!model.GetPropertyValue<bool>("Public", false))
                {
                    throw new KDUserFriendlyException(104, "不公开主题不允许订阅");
                }
                ThemeStoreOutput theme = new ThemeStoreOutput()
                {
                    Id = model.GetPropertyValue<long>("Id", 0),
                    Number = model.GetPropertyValue<string>("Number", null),
                    ContainCardNumber = model.GetPropertyValue<DynamicObjectCollection>("AnalysisThemeEntry", null).Count,
                    Title = model.GetPropertyValue<string>("Name", null),
                    Describe = model.GetPropertyValue<string>("Description", null),
                    CreateBy = model.GetChildPropertyValue<string>("CreatorId", "Name", null)
                };
                DynamicObjectCollection subscribeUserEntrys = model.GetPropertyValue<DynamicObjectCollection>("SubscribeUserEntry", null);
                // The dictionary holds the same row objects as the collection, so removing or
                // adding a row in both keeps them in step for the count below.
                Dictionary<long, DynamicObject> subscribeUserEntry = subscribeUserEntrys.ToDictionary(x => x.GetPropertyValue<long>("SubscribeUserId_Id", 0), y => y);
                if (!isSubscribe)//取消，从订阅列表移除
                {
                    if (subscribeUserEntry.ContainsKey(Context.UserId))
                    {
                        subscribeUserEntrys.Remove(subscribeUserEntry[Context.UserId]);
                        subscribeUserEntry.Remove(Context.UserId);
                    }
                }
                else //订阅，增加到已订阅列表
                {
                    if (!subscribeUserEntry.ContainsKey(Context.UserId))
                    {
                        // A new row is appended through the model and filled at the last index.
                        // The dictionary then points at that row, so the count includes the
                        // current user.
                        view.Model.CreateNewEntryRow("FSubscribeUserEntry");
                        int lastIndex = view.Model.GetEntryRowCount("FSubscribeUserEntry") - 1;
                        view.Model.SetValue("FSubscribeUserId", Context.UserId, lastIndex);
                        view.Model.SetValue("FSubscribeUserDate", TimeServiceHelper.GetSystemDateTime(Context), lastIndex);
                        subscribeUserEntry[Context.UserId] = subscribeUserEntrys[lastIndex];
                    }
                }
                // The unsubscribe list mirrors the subscribe list in reverse: subscribing clears
                // the user's unsubscribe row, and unsubscribing adds one if it is absent.
                // Repeating the same direction adds no duplicate rows.
                DynamicObjectCollection unsubscribeUserEntrys = model.GetPropertyValue<DynamicObjectCollection>("UnsubscribeUserEntry", null);
                Dictionary<long, DynamicObject> unsubscribeUserEntry = unsubscribeUserEntrys.ToDictionary(x => x.GetPropertyValue<long>("UnSubscribeUserId_Id", 0), y => y);
                //订阅，从已取消列表移除
                if (isSubscribe && unsubscribeUserEntry.ContainsKey(Context.UserId))
                {
                    unsubscribeUserEntrys.Remove(unsubscribeUserEntry[Context.UserId]);
                    unsubscribeUserEntry.Remove(Context.UserId);
                }
                else if (!isSubscribe && !unsubscribeUserEntry.ContainsKey(Context.UserId))//取消，增加到已取消列表
                {
                    view.Model.CreateNewEntryRow("FUnsubscribeUserEntry");
                    int lastIndex = view.Model.GetEntryRowCount("FUnsubscribeUserEntry") - 1;
                    view.Model.SetValue("FUnSubscribeUserId", Context.UserId, lastIndex);
                    view.Model.SetValue("FUnSubscribeUserDate", TimeServiceHelper.GetSystemDateTime(Context), lastIndex);
                    unsubscribeUserEntry[Context.UserId] = unsubscribeUserEntrys[lastIndex];
                }
                theme.IsSubscribe = isSubscribe;
                Dictionary<long, DynamicObject> allocateUserEntry = model.GetPropertyValue<DynamicObjectCollection>("AllocateUserEntry", null).ToDictionary(y => y.GetPropertyValue<long>("AllocateUserId_Id", 0), z => z);
                // This count is computed before saving. For example, allocated {1}, subscribed
                // {2,5} and unsubscribed {1} give 2.
                theme.SubscribeNumber = allocateUserEntry.Keys.Union(subscribeUserEntry.Keys).Except(unsubscribeUserEntry.Keys).Count();
                // A failed save throws 102 with the operation's messages after the prefix. The
                // theme is returned only after a successful save.
                var saveResult = BusinessDataServiceHelper.Save(Context, view.BusinessInfo, view.Model.DataObject, null, "");
                if (!saveResult.IsSuccess)
                {
                    throw new KDUserFriendlyException(102, MobBusinessUtils.GetErrMsgFromOperationResult("保存失败，失败原因：", saveResult));
                }
                return theme;
            }
            finally
            {
                view.Close();
            }
        }

        /// <summary>
        /// Decides whether the current user may view a theme and, when isValideCard is true, a
        /// given card in it. It returns false for a non-numeric theme id, for a theme not returned
        /// under data permissions, or for a card id not among the theme's card entries. Public
        /// themes then pass. Private themes pass only if the user has an allocate or subscribe row
        /// and no unsubscribe row. Card ids are compared as strings, so "007" does not match card
        /// 7.
        /// </summary>
        private bool IsHaveThemeRight(string themeId, string cardId = "", bool isValideCard = false)
        {
            long themeIdValue;
            if (!long.TryParse(themeId, out themeIdValue))
            {
                return false;
            }

            QueryBuilderParemeter para = new QueryBuilderParemeter()
            {
                FormId = "LIVE_AnalysisTheme",
                IsShowApproved = true,
                IsShowUsed = true,
                RequiresDataPermission = true,
            };
            // Loads the single theme by primary key, with the same approval, usage and
            // data-permission settings as the other theme queries.
            para.FilterClauseWihtKey = "FID = @FID";
            para.SqlParams.Add(new SqlParam("@FID", KDDbType.Int64, themeIdValue));
            var metaData = FormMetaDataCache.GetCachedFormMetaData(Context, "LIVE_AnalysisTheme");
            var dataObject = BusinessDataServiceHelper.Load(Context, metaData.BusinessInfo.GetDynamicObjectType(), para);
            var theme = dataObject.FirstOrDefault();
            if (theme == null) { return false; }
            // The card check runs before the public/private check, so a card outside the theme is
            // refused even on a public theme.
            if (isValideCard && !theme.GetPropertyValue<DynamicObjectCollection>("AnalysisThemeEntry", null).Any(x => x.GetPropertyValue<long>("CardId_Id", 0).ToString() == cardId))
            {
                return false;
            }
            // For a public theme, reaching this point is enough. No subscribe or unsubscribe rows
            // are consulted.
            bool isPrivateTheme = !theme.GetPropertyValue<bool>("Public", false);
            if (isPrivateTheme)//私有主题不公开，需要判断是否已经取消订阅
            {
                Dictionary<long, DynamicObject> unsubscribeUserEntry = theme.GetPropertyValue<DynamicObjectCollection>("UnsubscribeUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("UnSubscribeUserId_Id", 0), y => y);
                if (unsubscribeUserEntry.ContainsKey(Context.UserId))
                {
                    return false;
                }
                else//已订阅或者分配
                {
                    Dictionary<long, DynamicObject> allocateUserEntry = theme.GetPropertyValue<DynamicObjectCollection>("AllocateUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("AllocateUserId_Id", 0), y => y);
                    Dictionary<long, DynamicObject> subscribeUserEntry = theme.GetPropertyValue<DynamicObjectCollection>("SubscribeUserEntry", null).ToDictionary(x => x.GetPropertyValue<long>("SubscribeUserId_Id", 0), y => y);
                    if (!(allocateUserEntry.ContainsKey(Context.UserId) || subscribeUserEntry.ContainsKey(Context.UserId)))
                    {
                        return false;
                    }
                    else return true;

                }
            }
            return true;
        }
    }
}
