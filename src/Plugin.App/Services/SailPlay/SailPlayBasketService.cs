/*
 * Pushes the host restaurant's product groups and products to the SailPlay basket API as
 * categories and products, and caches the brand used when naming them. UpdateBrandName reads the
 * departments from the basket client and stores the "brand" attribute of the configured store
 * department under "brand-key" in the local cache. GetSendingSettings reads that entry back
 * together with the send-by-id flag, so Brand stays empty until a successful UpdateBrandName.
 * SendNomenclature sends top-level groups in parallel, each walking its subtree depth-first, then
 * sends products with no parent group in parallel. A failure on a single group or product is
 * logged and does not stop the rest of the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Plugin.Sdk.Extensions;
using Clients.SailPlay.Models.Department;
using LazyCache;
using Plugin.App.Extensions.SailPlay;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Data.Assortment;
using Serilog;
using IOperationService = Resto.Front.Api.IOperationService;

namespace Plugin.App.Services.SailPlay
{
    public sealed class SailPlayBasketService : ISailPlayBasketService
    {
        private readonly IOperationService _operationService;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly ILocalCacheService _localCache;
        private readonly IBasketClient _basketClient;
        private readonly ILogger _logger;

        public SailPlayBasketService(RemoteConfigurationService<SailPlayPluginConfig> configurationService,
            ILocalCacheService localCache,
            IOperationService operationService,
            IBasketClient basketClient,
            ILogger logger)
        {
            _configurationService = configurationService;
            _localCache = localCache;
            _operationService = operationService;
            _basketClient = basketClient;
            _logger = logger;
        }

        /// <summary>
        /// Builds the naming settings for one run: SendingById comes from the current remote
        /// config, and Brand comes from the cached entry, falling back to an empty string when
        /// nothing has been cached.
        /// </summary>
        public ProductSendSettings GetSendingSettings()
        {
            return new ProductSendSettings()
            {
                SendingById = _configurationService.Get().SendNomenclatureById,
                Brand = _localCache.Get<string>("brand-key") ?? string.Empty,
            };
        }

        public void UpdateBrandName()
        {
            // A null response or a non-Ok status falls through to the generic error at the end,
            // while an Ok response returns early whether or not a brand was found.
            var departmentsResponce = _basketClient.GetDepartments();
            if (departmentsResponce is not null)
            {
                if (departmentsResponce.Data?.Status == ResponceStatus.Ok)
                {
                    var departments = departmentsResponce.Data.Departments;
                    // Picks the first department whose Id equals the configured StoreDepartmentId,
                    // then its first attribute named "brand", and any missing level yields null
                    // through the ?. chain; e.g. department Id "5" with attribute brand="X" and
                    // StoreDepartmentId "5" gives "X".
                    var attribute = departments?
                        .FirstOrDefault(x => x.Id == _configurationService.Get().FirstSailPlayAccount.StoreDepartmentId)?
                        .Attributes?
                        .FirstOrDefault(x => x.AttributeName == "brand")?
                        .AttributeValue;



                    // Blank values are not cached, so a brand cached earlier stays in place.
                    if (!string.IsNullOrWhiteSpace(attribute))
                    {
                        _localCache.Insert("brand-key", attribute);
                    }
                    else
                    {
                        _logger.WithoutSentry().Error("Не удалось найти значение атрибута [brand] для текущего Store Department Id");
                    }
                    
                    return;
                }
            }

            _logger.WithoutSentry().Error("Не удалось получить значение атрибута [brand]");
        }


        public void SendNomenclature()
        {
            // Settings are captured once, so every group and product in this run uses the same
            // brand and id flag even if the cache or config changes mid-run.
            var sendSettings = GetSendingSettings();
            // Two SendNomenclature calls on the same instance cannot interleave, because both
            // parallel loops block until they finish, which keeps the whole send inside the lock.
            lock (this)
            {
                try
                {
                    // Отправка групп
                    var allGroups = _operationService.GetProductGroupsByHostRestaurant();

                    // Only root groups are passed on, and deeper groups are reached through
                    // RecursiveSendProductGroup. This Where is lazy, so it is evaluated once by
                    // Count() and again by Parallel.ForEach.
                    var topLevelGroups = allGroups.Where(item => item.TryGetParent() == null);
                    
                    int totalGroups = allGroups.Count;
                    int topLevelGroupsCount = topLevelGroups.Count();
                    
                    _logger.WithoutSentry().Information(
                        "Найдено групп: {TotalGroups}, топ-уровневых групп: {TopLevelGroups}", 
                        totalGroups, 
                        topLevelGroupsCount);

                    // All group subtrees finish before ungrouped products start.
                    SendProductGroups(topLevelGroups, sendSettings);

                    // Отправка продуктов без групп
                    var allProducts = _operationService.GetProductsByHostRestraunt();
                    
                    // Products without a parent group belong to no group walk, so they are sent
                    // here. Unlike products inside groups, they are not filtered by IsActive.
                    var ungroupedProducts = allProducts.Where(item => item.TryGetParent() == null);
                    
                    int totalProducts = allProducts.Count;
                    int ungroupedProductsCount = ungroupedProducts.Count();
                    
                    _logger.WithoutSentry().Information(
                        "Найдено продуктов: {TotalProducts}, безгрупповых продуктов: {UngroupedProducts}", 
                        totalProducts, 
                        ungroupedProductsCount);

                    SendUngroupedProducts(ungroupedProducts, sendSettings);
                }
                catch (Exception e)
                {
                    // This catch receives errors from fetching groups or products, while per-item
                    // errors are handled deeper; it logs the error and rethrows, and the lock is
                    // released on exit.
                    _logger.Error(e, "Ошибка при отправке номенклатуры");
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends each root subtree with up to one worker per processor. Each group's exception is
        /// caught inside the loop body, so the AggregateException handler only sees failures raised
        /// outside it, such as while enumerating groups.
        /// </summary>
        private void SendProductGroups(IEnumerable<IProductGroup> groups, ProductSendSettings sendSettings)
        {
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            try
            {
                Parallel.ForEach(groups, parallelOptions, group =>
                {
                    try
                    {
                        RecursiveSendProductGroup(group, sendSettings);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Ошибка при отправке группы {GroupId}:{GroupName}", group.Id, group.Name);
                    }
                });
            }
            catch (AggregateException ae)
            {
                _logger.Error(ae, "Ошибки при параллельной отправке групп");
                foreach (var innerEx in ae.InnerExceptions)
                {
                    _logger.Error(innerEx, "Внутренняя ошибка при отправке групп");
                }
            }
        }
        
        /// <summary>
        /// Follows the same pattern as SendProductGroups, calling SendProduct once for each product
        /// without a parent.
        /// </summary>
        private void SendUngroupedProducts(IEnumerable<IProduct> products, ProductSendSettings sendSettings)
        {
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            try
            {
                Parallel.ForEach(products, parallelOptions, product =>
                {
                    try
                    {
                        SendProduct(product, sendSettings);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Ошибка при отправке продукта {ProductId}:{ProductName}", product.Id, product.Name);
                    }
                });
            }
            catch (AggregateException ae)
            {
                _logger.Error(ae, "Ошибки при параллельной отправке продуктов");
                foreach (var innerEx in ae.InnerExceptions)
                {
                    _logger.Error(innerEx, "Внутренняя ошибка при отправке продуктов");
                }
            }
        }

        /// <summary>
        /// The category is added before its products and child groups, so the parent category
        /// exists before anything that references its SKU. A failing product or child group is
        /// logged and skipped. Only a failure in AddCategory or in listing children is logged here
        /// and rethrown to the caller.
        /// </summary>
        private void RecursiveSendProductGroup(IProductGroup parent,
            ProductSendSettings sendSettings)
        {
            try
            {
                // Добавляем категорию в SailPlay
                _basketClient.AddCategory(
                    parent.GetSailPlayProductGroupName(sendSettings), 
                    parent.GetSailPlayProductGroupSku(sendSettings.SendingById),
                    parent.TryGetParent()?.GetSailPlayProductGroupSku(sendSettings.SendingById));

                // Отправляем продукты из текущей группы
                var childProducts = parent.TryGetChildProducts()?.Where(item => item.IsActive);
                // A null result from TryGetChildProducts is treated as having no products.
                if (childProducts != null)
                {
                    foreach (var childProduct in childProducts)
                    {
                        try
                        {
                            SendProduct(childProduct, sendSettings);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Ошибка при отправке продукта {ProductId}:{ProductName} из группы {GroupId}", 
                                childProduct.Id, childProduct.Name, parent.Id);
                        }
                    }
                }
                
                // Рекурсивно отправляем дочерние группы
                var childGroups = parent.TryGetChildGroups();
                if (childGroups != null)
                {
                    foreach (var childGroup in childGroups)
                    {
                        try
                        {
                            // Recursion depth equals the nesting depth of the groups. A child that
                            // fails is logged by itself and again here, and its siblings continue.
                            RecursiveSendProductGroup(childGroup, sendSettings);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Ошибка при рекурсивной отправке дочерней группы {ChildGroupId}:{ChildGroupName} из группы {ParentGroupId}", 
                                childGroup.Id, childGroup.Name, parent.Id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при отправке группы {GroupId}:{GroupName}", parent.Id, parent.Name);
                throw;
            }
        }

        /// <summary>
        /// Calls AddProduct first. If the response body contains "already exist", the same name,
        /// SKU and parent SKU are sent through EditProduct, so a rerun updates existing products.
        /// Any other response, including null, is ignored.
        /// </summary>
        private void SendProduct(IProduct product, ProductSendSettings sendSettings)
        {
            try
            {
                var response = _basketClient.AddProduct(
                    product.GetSailPlayProductName(sendSettings), 
                    product.GetSailPlayProductSku(sendSettings.SendingById), 
                    product.TryGetParent()?.GetSailPlayProductGroupSku(sendSettings.SendingById));

                if (response?.Content?.Contains("already exist") ?? false)
                {
                    _basketClient.EditProduct(
                        product.GetSailPlayProductName(sendSettings), 
                        product.GetSailPlayProductSku(sendSettings.SendingById), 
                        product.TryGetParent()?.GetSailPlayProductGroupSku(sendSettings.SendingById));
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, and every caller catches and logs it again, so
                // one failure produces two log entries.
                _logger.Error(e, "Ошибка при отправке продукта {ProductId}:{ProductName}", product.Id, product.Name);
                throw;
            }
        }
    }
}
