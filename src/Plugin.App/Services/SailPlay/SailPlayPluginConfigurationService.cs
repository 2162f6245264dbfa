using System;
using System.Collections.Generic;
using Clients.SailPlay.Models;
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.App.Models.Configs.GeneralSetting;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using TerminalService.Sdk.Interfaces;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Services.SailPlay
{
    /// <summary>
    /// Keeps the SailPlay plugin config and pushes the store department id to the terminal whenever
    /// that config is updated. Load never returns null and never returns a config without an
    /// account.
    /// </summary>
    public sealed class SailPlayPluginConfigurationService : RemoteConfigurationService<SailPlayPluginConfig>
    {
        private readonly ITerminalService _terminalService;

        public SailPlayPluginConfigurationService(ITerminalService terminalService,
            GeneralTerminalInfo terminalInfo,
            IAppCache appCache,
            ILogger logger) : base(terminalService, terminalInfo, appCache, logger)
        {
            _terminalService = terminalService;
            // The subscription is made in the constructor, so every configuration update for as
            // long as this service lives triggers SendDepartmentId.
            terminalService.SubscribeUpdateConfiguration<SailPlayPluginConfig>(SendDepartmentId);
        }

        private void SendDepartmentId(SailPlayPluginConfig config)
        {
            try
            {
                var attributes = new List<KeyValuePair<string, string>>() {
                    new ("SailPlay.StoreDepartment.Id", config?.FirstSailPlayAccount?.StoreDepartmentId ?? " ")
                };

                // Wait blocks the update callback until the attribute is sent. A failed send then
                // surfaces here as an exception, not as a faulted task.
                _terminalService.UpdateAttributesAsync(attributes).Wait();
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so a failed send never reaches the code that
                // raised the configuration update.
                Logger?.Error($"Неудалось отправить атрибут SailPlay.StoreDepartment.Id. Ошибка: {e.Message}");
            }
        }

        protected override string ConfigFileName => "sailplay_plugin_config.json";

        public override SailPlayPluginConfig Load()
        {
            var result = base.Load();
            if (result == null)
            {
                result = GetDefaultConfig();
            }

            // A stored config without an account gets the default account: the https server and
            // empty credentials.
            if (result.FirstSailPlayAccount == null)
            {
                result.FirstSailPlayAccount = GetDefaultConfig()?.FirstSailPlayAccount;
            }

            if (result.FirstSailPlayAccount?.Server != null &&
                result.FirstSailPlayAccount.Server.TrimStart().StartsWith("http://"))
            {
                result.FirstSailPlayAccount.Server = result.FirstSailPlayAccount.Server
                    .Replace("http://", "https://");
            }

            return result;
        }

        protected override SailPlayPluginConfig GetDefaultConfig()
        {
            return new SailPlayPluginConfig()
            {
                FirstSailPlayAccount = new SailPlayConfig()
                {
                    Server = "https://sailplay.ru",
                    PinCode = "",
                    StoreDepartmentId = "",
                    StoreDepartmentKey = "",
                },

                IsBonusesUse = true, // Если true, то включаем возможность использовать бонусы (списание и начисления бонусов)

                PrintAdditionalInformation = true, // Если true, то включаем печать на чеке дополнительной информации (Текущий счет, начисленные живые баллы)

                AutoShowLoyalty = true, // Если true, то автоматом открываем окно лояльности после добавления блюда(ПЛЮС или ВЫБРАТЬ)

                AutoRegistrationEnabled = false, // Если true, то автоматом открываем окно регистрации после добавления блюда(ПЛЮС или ВЫБРАТЬ)

                RegistrationEnabled = false, // Если true, то убираем возможность регистрации

                DarkMode = true, // Если true, то поддерживается "Темная тема" в плагине лояльности

                RangeCountCharCardNumber = "10", // Диапазон количества символов карты

                OrderHandlingRule = new OrderHandlingRule(), // Правило обработки заказов

            };
        }
    }
}
